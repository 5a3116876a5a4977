/*
 * Runs the client side of a UDP game session: it announces the local unit, receives server
 * snapshots and merges them into a dictionary of known units, spawning, updating or destroying
 * their scene objects. Received messages are parked in one pending slot, currentMessage, which is
 * filled by the CreateThread loop or by CheckIncommingMessage and always guarded by msgLocker.
 * ReadMessage consumes that slot and answers with the local state. dcCount is reset by every
 * handled message and raised by errors and timer ticks; once it passes 150 the static end flag
 * stops the loops.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine.SceneManagement;
using System.Threading;
using System.Threading.Tasks;
namespace ServerTest
{
    public class UdpUser : UdpBase
    {
        public string name;
        /// <summary>
        /// Starts at 25 and is raised with Interlocked on failures and ticks. ReadMessage sets it
        /// to 0 whenever it handles a message, and LiveCheck and CreateLowLiveThread end the
        /// session once it exceeds 150.
        /// </summary>
        public int dcCount = 25;
        /// <summary>
        /// Hand-rolled guard around gameInfo in ReadMessage: code spins while it is above zero,
        /// then increments it around the work and decrements it in finally.
        /// </summary>
        public int threadLocker;
        public bool connected;
        public bool dead = false;
        public FileWriter myWriter = new FileWriter();

        /// <summary>
        /// Static, so setting it stops the loops of every instance; it is set on death or when
        /// dcCount passes 150.
        /// </summary>
        public static bool end; 
        // adding/removing from list is a messup, create new list on the go
        public List <Messages.GameUnitInfo> myInfo;
        /// <summary>
        /// Known units by id, including the local unit once the connection reply is handled.
        /// </summary>
        public Dictionary<int,Messages.GameUnitInfo> gameInfo;
        /// <summary>
        /// At most one received message waiting for ReadMessage; receivers either store it here or
        /// merge into it.
        /// </summary>
        private GameMessage currentMessage;
        /// <summary>
        /// Static, yet re-created by every constructor, so all instances share whichever lock was
        /// created last.
        /// </summary>
        public static System.Threading.ReaderWriterLockSlim msgLocker;
        public UdpUser(string name)
        {         
            
            this.name = name;
            myInfo = new List<ServerTest.Messages.GameUnitInfo>();
            gameInfo = new Dictionary<int, Messages.GameUnitInfo>();
            // myInfo[0] is the local unit; appearance comes from saved PlayerPrefs, which return 0
            // for unset keys.
            myInfo.Add(new ServerTest.Messages.GameUnitInfo());
            myInfo[0].UpdateInfo();
            myInfo[0].name = name;
            myInfo[0].body = (short)UnityEngine.PlayerPrefs.GetInt("playerBody");
            myInfo[0].jaw = (short)UnityEngine.PlayerPrefs.GetInt("playerJaw");
            myInfo[0].weapon = (short)UnityEngine.PlayerPrefs.GetInt("playerWeapon");
            myInfo[0].special = (short)UnityEngine.PlayerPrefs.GetInt("playerSpecial");
            msgLocker = new System.Threading.ReaderWriterLockSlim();
            connected = false;
        }
        /// <summary>
        /// RemoteSettings values take precedence over the parameters when present. The CONNECTION
        /// send announces the local unit, and the reply is handled in ReadMessage.
        /// </summary>
        public void ConnectTo(string hostname = "game-server.example", int port = 32123){
            Client.Connect(UnityEngine.RemoteSettings.GetString("hostname", hostname),UnityEngine.RemoteSettings.GetInt("port", port));
            Send(MsgType.CONNECTION ,myInfo);
        }

        /// <summary>
        /// Until the connection reply has been handled, each state send repeats the CONNECTION
        /// request, so a lost reply is asked for again.
        /// </summary>
        public void SendLiveMessage()
        {
            myWriter.Write(myInfo[0].ToString()+System.Environment.NewLine+"---My state send---");
            if (connected)
            {           
                Send(MsgType.MESSAGE, myInfo);
            }
            else
            {
                Send(MsgType.CONNECTION, myInfo);
            }
        }

        public void SendEventMessage(Messages.GameUnitInfo hitedObject)
        {
            // Hits on the local unit are not sent; others go as a one-element list, the shape Send
            // takes.
            if (hitedObject.id != myInfo[0].id)
            {
                List<Messages.GameUnitInfo> newList = new List<Messages.GameUnitInfo>();
                newList.Add(hitedObject);
                Send(MsgType.HIT, newList);
            }
        }
        /// <summary>
        /// Background receive loop that awaits a new message only while none is pending. Received
        /// messages are stored or merged under the write lock, a CONNECTION message ends the loop,
        /// and failures only raise dcCount. The returned source cancels the loop.
        /// </summary>
        public override CancellationTokenSource CreateThread()
        {
            CancellationTokenSource cancelSource = new CancellationTokenSource();
            CancellationToken token = cancelSource.Token;
            Task.Factory.StartNew(
            async () =>
            {

                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        GameMessage msg;
                        bool busy = false;
                        msgLocker.EnterReadLock();
                        try
                        {
                            if (currentMessage != null)
                            {
                                busy = true;
                            }
                        }
                        finally
                        {
                            msgLocker.ExitReadLock();
                        }
                        // While a message waits for ReadMessage the loop spins back without
                        // receiving, so nothing is read over an unhandled message.
                        if (busy)
                        {
                            continue;
                        }
                        msg = await Receive();
                        UnityEngine.Debug.Log("1");
                        // A CONNECTION message ends the loop without being stored, so it never
                        // reaches ReadMessage by this path.
                        if (msg.Type != MsgType.CONNECTION)
                        {
                            msgLocker.EnterWriteLock();
                            try
                            {
                                // Checked again under the write lock, because
                                // CheckIncommingMessage may have stored a message since the read
                                // check.
                                if (currentMessage != null)
                                {
                                    currentMessage.Update(msg);
                                }
                                else
                                {
                                    currentMessage = msg;
                                }
                            }
                            finally
                            {
                                msgLocker.ExitWriteLock();
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Threading.Interlocked.Increment(ref dcCount);
                    }
                    if (end)
                    {
                        break;
                    }
                }
           }, token);
            return cancelSource;
        }
        /// <summary>
        /// Synchronous alternative to the receive loop that drains at most ten queued messages per
        /// call. Once connected, MESSAGE and HIT messages merge into a pending one; any other type,
        /// or anything before connection, replaces it, so a CONNECTION reply always takes the slot.
        /// </summary>
        public void CheckIncommingMessage()
        {
            try
            {
                if (Client.Available > 0)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        if (Client.Available <= 0)
                        {
                            break;
                        }
                        myWriter.Write("Available bytes: "+Client.Available.ToString()+System.Environment.NewLine);
                        GameMessage msg = ReceiveSynch();

                        msgLocker.EnterWriteLock();
                        try
                        {
                            if (currentMessage != null && connected && (msg.Type == MsgType.MESSAGE || msg.Type == MsgType.HIT))
                            {
                                currentMessage.Update(msg);
                            }
                            else
                            {
                                currentMessage = msg;
                            }
                        }
                        finally
                        {
                            msgLocker.ExitWriteLock();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                 // A failed read only raises the counter and stops this call's draining; the
                 // pending message stays as it was.
                 System.Threading.Interlocked.Increment(ref dcCount);
            }

        }
        /// <summary>
        /// Holds the write lock for the whole step, so receivers cannot change the message while it
        /// is applied; with nothing pending it does nothing and sends nothing.
        /// </summary>
        public void ReadMessage()
        {


            msgLocker.EnterWriteLock();
            try
            {
                if (currentMessage != null)
                {
                    // Any handled message counts as a sign of life, so the counter restarts from
                    // zero.
                    dcCount = 0;
                    if (currentMessage.Type == MsgType.CONNECTION)
                    {

                        // The connection reply names the endpoint to use from now on; Client is
                        // reconnected to it and the local unit takes the id it assigns.
                        endPoint = new IPEndPoint(currentMessage.connectionInfo.address, currentMessage.connectionInfo.port);
                        Client.Connect(endPoint);
                        myInfo[0].id = currentMessage.connectionInfo.id;
                        // Putting the local unit 20 events ahead keeps stale server copies from
                        // overwriting it below. For example, local 5 becomes 25, a received copy
                        // at 10 gives diff 15 and is ignored.
                        myInfo[0].eventCount += 20;
                        while (threadLocker > 0) {}
                        System.Threading.Interlocked.Increment(ref threadLocker);
                        try
                        {
                            // Removing first lets a repeated connection reply register the same id
                            // again without Add throwing.
                            if (gameInfo.ContainsKey(myInfo[0].id))
                            {
                                gameInfo.Remove(myInfo[0].id);
                            }
                            gameInfo.Add(myInfo[0].id, myInfo[0]);

                            MultiObjectController.instance.UpdateMyInfo(myInfo[0]);
                        }
                        finally
                        {
                            System.Threading.Interlocked.Decrement(ref threadLocker);
                        }
                        connected = true;
                    }
                    if (currentMessage.unitInfo != null)
                    {
                        string traceinfo = string.Empty;
                        List<int> destroyList = new List<int>();
                        Dictionary<int, Messages.GameUnitInfo> newList = new Dictionary<int, Messages.GameUnitInfo>();
                        // Id map of the snapshot; for duplicate ids the first entry wins.
                        for (int i = 0; i < currentMessage.unitInfo.Count; i++)
                        {
                            if (!newList.ContainsKey(currentMessage.unitInfo[i].id))
                            {
                                newList.Add(currentMessage.unitInfo[i].id, currentMessage.unitInfo[i]);
                            }

                        }
                        while (threadLocker > 0) { }
                        System.Threading.Interlocked.Increment(ref threadLocker);
                        try
                        {
                        // Other units missing from this snapshot age by one. After more than 150
                        // misses, or once hp is 0 or less, they are queued and removed after the
                        // loop, because gameInfo cannot change while being enumerated.
                        foreach (Messages.GameUnitInfo unit in gameInfo.Values)
                        {
                            if (unit.id != myInfo[0].id)
                            {
                                Messages.GameUnitInfo received;
                                newList.TryGetValue(unit.id,out received);
                                if (received == null)
                                {
                                    
                                    if (unit.dcCount > 150 || unit.hp <= 0)
                                    {
                                        destroyList.Add(unit.id);
                                    }
                                    else
                                    {
                                        unit.dcCount++;
                                    }
                                }
                            }

                        }
                        for (int i = 0; i < destroyList.Count; i++)
                        {
                            myWriter.Write(gameInfo[destroyList[i]].ToString()+" --- REMOVE"+System.Environment.NewLine);
                            if (gameInfo[destroyList[i]].gameObject != null)
                            {
                                // Negative hp passes true to ToDestroy; hp of exactly 0, or a unit
                                // that only aged out, passes false.
                                if (gameInfo[destroyList[i]].hp < 0)
                                {
                                    gameInfo[destroyList[i]].gameObject.GetComponent<Destructable>().ToDestroy(true);
                                }
                                else
                                {
                                    gameInfo[destroyList[i]].gameObject.GetComponent<Destructable>().ToDestroy(false);
                                }

                            }
                            gameInfo.Remove(destroyList[i]);
                        }
                        // A known unit is replaced when the received eventCount is equal or newer,
                        // or when the stored copy has missed over 50 updates. The new copy keeps
                        // the old gameObject and starts at zero misses. For example, stored 7 and
                        // received 9 give diff -2 and replace; stored 9 and received 7 keep the
                        // old copy and age it.
                        foreach (Messages.GameUnitInfo unit in newList.Values)
                        {
                            Messages.GameUnitInfo myUnit;
                            gameInfo.TryGetValue(unit.id,out myUnit);
                            if (myUnit != null)
                            {
                                int diff = myUnit.eventCount - unit.eventCount;
                                if (diff <= 0 || myUnit.dcCount > 50)
                                {
                                    // Checked before myInfo[0] is reassigned, so the local slot
                                    // follows the server copy; hp of 0 or less marks death, stops
                                    // all loops and loads the Collector scene.
                                    if (myUnit == myInfo[0])
                                    {
                                        myInfo[0] = unit;
                                        if (unit.hp <= 0)
                                        {
                                            dead = true;
                                            end = true;
                                            SceneManager.LoadScene("Collector");
                                        }
                                    }
                                    unit.gameObject = myUnit.gameObject;
                                    myUnit = unit;
                                    myUnit.dcCount = 0;
                                    gameInfo[myUnit.id] = myUnit;
                                    // After the reassignment above, this matches exactly when the
                                    // unit is the local one.
                                    if (myUnit == myInfo[0])
                                    {
                                        MultiObjectController.UpdateObject(myUnit, true);
                                    }
                                    else
                                    {
                                        MultiObjectController.UpdateObject(myUnit);
                                    }
                                }
                                else
                                {
                                    // The local unit never ages here, so only a newer or equal
                                    // server eventCount replaces it.
                                    if(myUnit != myInfo[0])
                                    myUnit.dcCount++;
                                }                                
                            }
                            else
                            {
                                // Unknown units are added and spawned only while alive, so a dead
                                // unit's first appearance creates nothing.
                                if (unit.hp > 0)
                                {
                                    gameInfo.Add(unit.id, unit);
                                    MultiObjectController.instance.SpawnObject(unit);
                                }                                
                            }
                        }
                        foreach (Messages.GameUnitInfo unit in gameInfo.Values)
                        {
                            traceinfo += unit.ToString() + "\n";
                        }
                        }
                        finally
                        {
                            System.Threading.Interlocked.Decrement(ref threadLocker);
                        }
                        WriteLine("Received message: " + traceinfo);
                    }
                    // Every handled message is answered with the local state, and the slot is then
                    // cleared so receivers may store the next.
                    SendLiveMessage();
                    currentMessage = null;
                }
            }
            finally
            {
                msgLocker.ExitWriteLock();
            }
        }

        /// <summary>
        /// Tick roughly every 29 ms that only raises the counter. With no message handled, it alone
        /// passes 150 after 151 ticks, about 4.4 seconds.
        /// </summary>
        public override CancellationTokenSource CreateLiveThread()
        {
            CancellationTokenSource cancelSource = new CancellationTokenSource();
            CancellationToken token = cancelSource.Token;
              Task.Factory.StartNew(
                 async () =>
                {
                    for (; !token.IsCancellationRequested; )
                    {
                        try
                        {
                            await Task.Delay(29);
                            UnityEngine.Debug.Log("11");
                            System.Threading.Interlocked.Increment(ref dcCount);
                        }
                        catch (Exception ex)
                        {

                        }
                        if (end)
                        {
                            break;
                        }
                    }
                }, token);
            return cancelSource;
        }
        /// <summary>
        /// Call count for LiveCheck, cycled so that after the first call it runs from 1 to 24.
        /// </summary>
        int liveWaiter;
        
        /// <summary>
        /// The first call (0) sends; after that, each 24-call cycle sends at 5, 10, 15 and 20 and
        /// checks the counter once, at 24. Each send also raises the counter. Past 150, end is set,
        /// the counter is reset, and the scene's MultiObjectController disconnects.
        /// </summary>
        public void LiveCheck()
        {
            if (liveWaiter % 5 == 0)
            {
                SendLiveMessage();
                System.Threading.Interlocked.Increment(ref dcCount);              
            }
            if (liveWaiter > 23)
            {
                liveWaiter = 0;
                if (dcCount > 150)
                {
                    end = true;
                    dcCount = 0;
                    UnityEngine.Object.FindObjectOfType<MultiObjectController>().Disconnect();
                }
            }
            liveWaiter++;
            
            
        }

        /// <summary>
        /// Slower loop, about every 599 ms, that sends state itself and raises the counter. Past
        /// 150, it sets end and resets the counter without calling Disconnect, which stops every
        /// loop that checks end.
        /// </summary>
        public CancellationTokenSource CreateLowLiveThread()
        {
            CancellationTokenSource cancelSource = new CancellationTokenSource();
            CancellationToken token = cancelSource.Token;
            Task.Factory.StartNew(
                 async () =>
                 {
                     for (; !token.IsCancellationRequested; )
                     {
                         try
                         {
                             await Task.Delay(599);
                             UnityEngine.Debug.Log("111");
                             SendLiveMessage();
                             System.Threading.Interlocked.Increment(ref dcCount);
                             if (dcCount > 150)
                             {
                                 end = true;
                                 dcCount = 0;
                             }
                         }
                         catch (Exception ex)
                         {

                         }
                         if (end)
                         {
                             break;
                         }
                     }
                 }, token);
            return cancelSource;
        }
    }
}
