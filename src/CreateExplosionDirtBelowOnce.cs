/*
 * Scatters a burst of dirt marks around a point offset from this object, and dirties objects and
 * players near that point. Paint draws a random mark count and, for each mark, a random X/Z offset
 * and brush size. Each mark goes out as a buffered DirtFloor RPC to PaintDirtManager with no
 * NeedsToPaintPosition check and no ownership check, so every client that calls Paint sends its
 * own marks. SpreadDirt looks within 1.3 units of the same point for Constructables and players in
 * the given room, sends CleanRPC to the former and raises dirt on the latter.
 */
using UnityEngine;

public class CreateExplosionDirtBelowOnce : MonoBehaviour
{
    public DirtType dirtType;
    public float paintDelay;
    public float minBrushSize;
    public float maxBrushSize;
    public float minExplosionNumber;
    public float maxExplosionNumber;
    public float minExplosionSize;
    public float maxExplosionSize;
    public Vector3 explosionDislocation;
    public bool randomRotation = true;
    float randomExplosionNumber;
    Vector3 randomExplosionSize;

    public void Paint()
    {
        Vector3 pos = dislocatedPosition();

        // The count is a float and the loop runs while i is below it, so 2.3 gives three marks and
        // a range of 0 to 0 gives none.
        randomExplosionNumber = Random.Range(minExplosionNumber, maxExplosionNumber);

        for (int i = 0; i < randomExplosionNumber; i++)
        {
            // The offsets are in world X and Z and are not rotated. A range of 0 to 2 places marks
            // between (0,0,0) and (2,0,2) from the point, on the +X/+Z side only.
            randomExplosionSize = new Vector3(Random.Range(minExplosionSize, maxExplosionSize), 0, Random.Range(minExplosionSize, maxExplosionSize));

            float bs = Random.Range(minBrushSize, maxBrushSize);
            float termicFactor = Random.Range(0, 360);

            if (randomRotation)
                PaintDirtManager.Instance.photonView.RPC("DirtFloor", Photon.Pun.RpcTarget.AllBuffered, dirtType, pos + randomExplosionSize, termicFactor, bs);
            else
                PaintDirtManager.Instance.photonView.RPC("DirtFloor", Photon.Pun.RpcTarget.AllBuffered, dirtType, pos + randomExplosionSize, transform.parent.localEulerAngles.y, bs);
        }
    }

    /// <summary>
    /// The offset follows the object's own axes, so a dislocation of (0,0,1) is always one unit in
    /// front of the object, whichever way it faces.
    /// </summary>
    Vector3 dislocatedPosition()
    {
        var xDis = explosionDislocation.x * transform.right;
        var yDis = explosionDislocation.y * transform.up;
        var zDis = explosionDislocation.z * transform.forward;

        return transform.position + xDis + yDis + zDis; 
    }

    public void SpreadDirt(ShipRoom room)
    {
        Collider[] hitColliders = Physics.OverlapSphere(dislocatedPosition(), 1.3f);

        foreach (var collider in hitColliders)
        {
            Constructable c = collider.GetComponentInParent<Constructable>();
            // An `is` test on null is false, so colliders without a Constructable fall through to
            // the null check below.
            if ( c is ModuleDoor) continue;
            if (c != null)
            {
                // Indexes the first entry without a length check, so GetCurrentRoom must return at
                // least one room; a match on either of the first two entries counts.
                var rooms = c.GetCurrentRoom();

                if(rooms[0] == room || (rooms.Length > 1 && rooms[1] == room))
                    c.photonView.RPC("CleanRPC", Photon.Pun.RpcTarget.All, false, true);
            }

            // Characters are looked up on the collider itself, not its parents. An object with
            // several colliders in range is handled once per collider.
            Character ch = collider.GetComponent<Character>();

            if(ch != null && ch.playerStamina != null && ch is PlayerCharacter && !(ch as PlayerCharacter).InQuarantine && ch.GetCurrentRoom() == room)
            {
                // The per-check increase is truncated to an int, so 2.9 adds 2.
                ch.playerStamina.UpdateDirt((int)GameValues.Instance.DirtinessIncreasePerCheck);
            }
        }
    }
}
