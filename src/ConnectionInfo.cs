/*
 * Packs a connection's port, IPv4 address and id into a fixed 12-byte layout and reads it back.
 * Order is port, four address bytes, id, with each int in BitConverter's native byte order.
 * GetBytes and the byte[] constructor must keep the same order.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

public class ConnectionInfo
    {
    public int id;
    public int port;
    public IPAddress address;
    public ConnectionInfo(int id,int port,IPAddress address)
        {
            this.id = id;
            this.port = port;
            this.address = address;
        }
    public ConnectionInfo(byte[] data)
        {
            int index = 0;
            port = BitConverter.ToInt32(data, index);
            index += sizeof(int);

            var byteIP = new Byte[4];
            // Exactly four bytes are taken after the port, so the address is always read as IPv4.
            Array.Copy(data, index, byteIP, 0, sizeof(int));
            address = new IPAddress(byteIP);
            index += sizeof(int);

            id = BitConverter.ToInt32(data, index);
            index += sizeof(int);
        }
    /// <summary>
    /// Three four-byte fields, the length the byte[] constructor reads.
    /// </summary>
    public static int byteSize
        {
            get
            {
                return sizeof(int) * 3;
            }
        }

        public byte[] GetBytes()
        {
            byte[] data;
            using (MemoryStream mem = new MemoryStream())
            {
                byte[] src = BitConverter.GetBytes(port);
                mem.Write(src, 0, src.Length);

                src = address.GetAddressBytes();
                mem.Write(src, 0, src.Length);

                src = BitConverter.GetBytes(id);
                mem.Write(src, 0, src.Length);

                data = mem.ToArray();
            }
            return data;
        }


    }
