/*
 * Holds one unit's or resource's state for messages. UpdateInfo refreshes it from the client's
 * GameObject, and ToString gives it on one line.
 */
using UnityEngine;

namespace ServerTest.Messages
{
    /// <summary>
    /// What the game and the server know of one unit (type 1) or resource (type 0); a resource's hp
    /// is its corruption. gameObject is the client's own and is not sent.
    /// </summary>
    public class GameUnitInfo
    {
        public int id;
        public string name = "";
        public int type;
        public short body, jaw, weapon, special;
        public float posX, posY, rotation;
        public float velocityX, velocityY, angularVelocity;
        public int hp;
        public int eventCount;
        public int dcCount;
        public GameObject gameObject;

        public void UpdateInfo()
        {
            // Without a client object, the fields keep whatever they last held.
            if (gameObject == null)
            {
                return;
            }
            posX = gameObject.transform.position.x;
            posY = gameObject.transform.position.y;
            rotation = gameObject.transform.rotation.eulerAngles.z;
            // The object must have a Rigidbody2D; without one this throws.
            Rigidbody2D rigid = gameObject.GetComponent<Rigidbody2D>();
            velocityX = rigid.velocity.x;
            velocityY = rigid.velocity.y;
            angularVelocity = rigid.angularVelocity;
            UnitController unit = gameObject.GetComponent<UnitController>();
            // A unit's hp is truncated, so 37.8 becomes 37. Anything else must carry a
            // ResourceController, whose corruption is sent as hp.
            hp = unit != null ? (int)unit._hp : gameObject.GetComponent<ResourceController>()._corruption;
        }

        public override string ToString()
        {
            // Numbers are formatted with the current culture's decimal separator.
            return "#" + id + " " + name + " type " + type + " parts " + body + "/" + jaw + "/" + weapon + "/" + special
                + " at (" + posX.ToString("0.00") + ", " + posY.ToString("0.00") + ") rot " + rotation.ToString("0")
                + " vel (" + velocityX.ToString("0.00") + ", " + velocityY.ToString("0.00") + ", " + angularVelocity.ToString("0.0")
                + ") hp " + hp + " events " + eventCount + " dc " + dcCount;
        }
    }
}
