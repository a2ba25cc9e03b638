/*
 * Drives one puzzle piece each frame after movement: it tilts the piece toward its direction of
 * travel, keeps a released piece inside screen edges shared by all pieces, and moves it along z
 * toward the nearest surface found by rays cast from its four corners. The setters setId, setPiece
 * and set3d return the same instance so setup can be chained. setPiece must run before the
 * raycasts mean anything, since the corner offsets stay at zero until then. PickUp and Drop choose
 * which z behaviour runs, and RecalculateBounds must be called so the edge clamp uses the current
 * size of the piece and its children.
 */
using System.Collections.Generic;
using UnityEngine;

public class JigsawPieceGO : MonoBehaviour
{
    /// <summary>
    /// Play-area edges in world units, static and so shared by every piece; LateUpdate nudges a
    /// released piece back inside them.
    /// </summary>
    public static float CurrentTopBound;
    public static float CurrentBottomBound = 0;
    public static float CurrentLeftBound;
    public static float CurrentRightBound;

    public int id = 0;
    public bool locked = false;
    /// <summary>
    /// Position at the previous LateUpdate; the difference from it drives the tilt.
    /// </summary>
    private Vector3 lastPos;
    /// <summary>
    /// True while held (PickUp) and false after Drop. It selects between the edge clamp with
    /// falling and the held-piece z easing, and it starts true.
    /// </summary>
    private bool isUnderInfluence = true;

    public bool is3d = true;

    /// <summary>
    /// Fall speed along +z, built up each frame and reset to zero on landing.
    /// </summary>
    private float zSpeed = 0;

    /// <summary>
    /// Corner positions relative to the pivot, set by setPiece and used as ray origins.
    /// </summary>
    private Vector3 topLeft;
    private Vector3 topRight;
    private Vector3 bottomLeft;
    private Vector3 bottomRight;

    /// <summary>
    /// Combined renderer box shrunk to 95%, plus the offset from its center to the pivot, so the
    /// box can follow the piece without measuring the renderers again.
    /// </summary>
    public Bounds bounds;
    public Vector3 boundsOffset;

    public List<JigsawPlugLogic> otherPiecesToSnapTo = new List<JigsawPlugLogic>();

    public JigsawPieceGO setId(int id)
    {
        Debug.Log("Setting ID to " + id);
        this.id = id;
        return this;
    }

    /// <summary>
    /// Stores the corners of the JigsawPiece shifted by the offsets and flattened to z=0; a corner
    /// at (3, 2) with offsets (1, 1) becomes (2, 1, 0).
    /// </summary>
    public JigsawPieceGO setPiece( JigsawPiece piece, float offsetX, float offsetY)
    {
        topLeft = new Vector3(piece.topLeft.x - offsetX, piece.topLeft.y - offsetY, 0 );
        topRight = new Vector3(piece.topRight.x - offsetX, piece.topRight.y - offsetY, 0);
        bottomLeft = new Vector3(piece.bottomLeft.x - offsetX, piece.bottomLeft.y - offsetY, 0);
        bottomRight = new Vector3(piece.bottomRight.x - offsetX, piece.bottomRight.y - offsetY, 0);
        return this;
    }

    public JigsawPieceGO set3d(bool enabled)
    {
        is3d = enabled;
        return this;
    }

    /// <summary>
    /// Starts an empty box at the pivot and grows it to cover this renderer and every renderer
    /// below it in the hierarchy.
    /// </summary>
    public void RecalculateBounds()
    {
        bounds = new Bounds( this.transform.position, Vector3.zero);
        bounds.Encapsulate( renderer.bounds );

        Renderer[] renderers = this.gameObject.GetComponentsInChildren<Renderer>();
        for ( int j=0; j < renderers.Length; j++)
        {
            bounds.Encapsulate( renderers[j].bounds);
        }

        // Scales the size around the same center, so a size of 2 x 2 becomes 1.9 x 1.9.
        bounds.size = bounds.size * 0.95f;
        // LateUpdate and OnDrawGizmos re-center the box as position minus this offset.
        boundsOffset = this.transform.position - bounds.center;
    }

    void LateUpdate()
    {
        // Children of a compound skip all of this, so only the top-level object runs it.
        // transform.parent is read here, so the piece must have a parent.
        if ( this.transform.parent.tag == "compound")
        {
            return;
        }
        
        Vector3 curPos = this.transform.position;

        // Extra z offset used when held over the bottom-world layer: 0.09 in 3D and 0.02 in flat
        // mode.
        float tiltZAmount = 0.09f;
        if (!is3d)
        {
            tiltZAmount = 0.02f;
        }

        // Maximum tilt in degrees: 20 for a single piece and 10 for a compound. It is 0 when flat
        // or when tilt is off in GameSettings.
        float tiltangle = 20;
        if (this.gameObject.tag == "compound")
        {
            tiltangle = 10;
        }

        if (!is3d)
        {
            tiltangle = 0;
        }
        if (GameSettings.enableTilt == false)
        {
            tiltangle = 0;
        }

        Vector3 diff = (curPos - lastPos);
        
        // Tilt is proportional to the movement since the last frame. Moving 0.1 to the right with
        // tiltangle 20 gives y = -0.1 * 20 * 6 = -12 degrees, which is inside the limit; moving
        // 0.2 gives -24, which the clamp cuts to -20. Vertical movement tilts around x.
        Vector3 newRot = new Vector3(diff.y * tiltangle * 6, -diff.x * tiltangle * 6, 0);
        newRot.x = Mathf.Clamp(newRot.x, -1 * tiltangle, tiltangle);
        newRot.y = Mathf.Clamp(newRot.y, -1 * tiltangle, tiltangle);

        // Slerping 20% of the way each frame eases toward the target, so the tilt lags behind the
        // movement and fades once the piece stops.
        this.transform.localRotation = Quaternion.Slerp(this.transform.localRotation, Quaternion.Euler(newRot), 0.2f);

        lastPos = curPos;

        // allow move during unsnapping
        if ( !this.isUnderInfluence)
        {
            bounds.center = this.transform.position - this.boundsOffset;   // recalc bounds

            // push back into screen if we're unsnapping and we're dragging it off the edge
            Vector3 fixPos = this.transform.position;
            // Each edge that is overshot pulls the piece back by at most 0.1 per frame, so a piece
            // 0.35 past the top needs four frames (0.1, 0.1, 0.1, 0.05). fixPos carries over
            // between the checks, so a corner fixes both axes in the same frame.
            if (bounds.max.y > CurrentTopBound)
            {
                fixPos.y -= Mathf.Min(.1f, bounds.max.y - CurrentTopBound);
                this.transform.position = fixPos;
            }
            if (bounds.min.y < CurrentBottomBound)
            {
                fixPos.y += Mathf.Min(.1f, CurrentBottomBound - bounds.min.y);
                this.transform.position = fixPos;
            }
            if (bounds.min.x < CurrentLeftBound)
            { 
                fixPos.x += Mathf.Min(0.1f, CurrentLeftBound - bounds.min.x);
                this.transform.position = fixPos;
            }
            if (bounds.max.x > CurrentRightBound)
            {
                fixPos.x -= Mathf.Min(0.1f, bounds.max.x - CurrentRightBound);
                this.transform.position = fixPos;
            }

        }
 
        if (!isUnderInfluence)
        {     
            // A released piece with z below -0.01 falls toward +z until it reaches the nearest
            // surface under any corner.
            if ( this.transform.position.z < -0.01f)
            {
                // Landing depth used when no corner ray hits anything.
                float zTarget = 100f;

                // falling
                RaycastHit hit;
                Vector3 rayDir = new Vector3(0,0,1);

                // Rays start at each corner and point along +z; the smallest hit z among the four
                // becomes the target.
                if (Physics.Raycast(new Ray(this.transform.position + topLeft, rayDir),out hit))
                {
                    if ( hit.point.z < zTarget)
                    {
                        zTarget = hit.point.z;
                    }
                    Debug.DrawLine(this.transform.position + topLeft, hit.point, Color.green );
                }
                if (Physics.Raycast(new Ray(this.transform.position + topRight, rayDir), out hit))
                {
                    if (hit.point.z < zTarget)
                    {
                        zTarget = hit.point.z;
                    }
                    Debug.DrawLine(this.transform.position + topRight, hit.point, Color.green);
                }
                if (Physics.Raycast(new Ray(this.transform.position + bottomLeft, rayDir), out hit))
                {
                    if (hit.point.z < zTarget)
                    {
                        zTarget = hit.point.z;
                    }
                    Debug.DrawLine(this.transform.position + bottomLeft, hit.point, Color.green);
                }
                if (Physics.Raycast(new Ray(this.transform.position + bottomRight, rayDir), out hit))
                {
                    if (hit.point.z < zTarget)
                    {
                        zTarget = hit.point.z;
                    }
                    Debug.DrawLine(this.transform.position + bottomRight, hit.point, Color.green);
                }
                
                // Stops 0.01 short of the hit so the piece rests just in front of the surface.
                zTarget -= 0.01f;

                // Speed grows by deltaTime each frame, which gives constant acceleration; at 60
                // fps the step after three frames is 0.05.
                zSpeed += Time.deltaTime;
                Vector3 fallingPos = this.transform.position;
                fallingPos.z += zSpeed;

                // Clamps to the target and resets the speed so the next fall starts from rest.
                if ( fallingPos.z >= zTarget)
                {
                    fallingPos.z = zTarget;
                    zSpeed = 0;
                }
                
                this.transform.position = fallingPos;

            }
            else if (this.transform.position.z > 0.0001f)
            {
                // A released piece that is past z=0 is put straight back on it.
                Vector3 newPos = this.transform.position;
                newPos.z = 0;
                this.transform.position = newPos;
            }
        }
        if (isUnderInfluence)
        {
            // Held pieces on the bottom-world layer ease toward the surface in front of them.
            if (this.gameObject.layer == (int)ObjectLayer.LAYER_BOTTOM_WORLD)
            {
                float zTarget = 100f;

                RaycastHit hit;
                Vector3 rayDir = new Vector3(0, 0, 1);

                // Rays start 2 units toward -z from each corner, reach 100 units, and skip every
                // object on the bottom-world layer, which includes this piece.
                Vector3 offset = new Vector3(0, 0, -2);
                int rayLength = 100;
                if (Physics.Raycast(new Ray(this.transform.position + topLeft + offset, rayDir), out hit, rayLength, ~(1 << (int)ObjectLayer.LAYER_BOTTOM_WORLD)))
                {
                    if (hit.point.z < zTarget)
                    {
                        zTarget = hit.point.z;
                    }
                    Debug.DrawLine(this.transform.position + topLeft + offset, hit.point, Color.blue);
                }
                if (Physics.Raycast(new Ray(this.transform.position + topRight + offset, rayDir), out hit, rayLength, ~(1 << (int)ObjectLayer.LAYER_BOTTOM_WORLD)))
                {
                    if (hit.point.z < zTarget)
                    {
                        zTarget = hit.point.z;
                    }
                    Debug.DrawLine(this.transform.position + topRight + offset, hit.point, Color.blue);

                }
                if (Physics.Raycast(new Ray(this.transform.position + bottomLeft + offset, rayDir), out hit, rayLength, ~(1 << (int)ObjectLayer.LAYER_BOTTOM_WORLD)))
                {
                    if (hit.point.z < zTarget)
                    {
                        zTarget = hit.point.z;
                    }
                    Debug.DrawLine(this.transform.position + bottomLeft + offset, hit.point, Color.blue);

                }
                if (Physics.Raycast(new Ray(this.transform.position + bottomRight + offset, rayDir), out hit, rayLength, ~(1 << (int)ObjectLayer.LAYER_BOTTOM_WORLD)))
                {
                    if (hit.point.z < zTarget)
                    {
                        zTarget = hit.point.z;
                    }
                    Debug.DrawLine(this.transform.position + bottomRight + offset, hit.point, Color.blue);

                }

                Debug.DrawLine(this.transform.position, new Vector3(this.transform.position.x, this.transform.position.y, zTarget), Color.yellow);


                // Each frame covers 10% of the remaining gap to the hit z minus tiltZAmount. Going
                // from z=0 toward a hit at 1 in 3D makes the goal 0.91, and one frame moves the
                // piece to 0.091.
                float newZ = Mathf.Lerp(this.transform.position.z, zTarget - tiltZAmount, 0.1f);
                this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y, newZ);
            }
        }
    }

    // lets tell it that we're just dropping it.
    public void Drop()
    {
        // Switches LateUpdate to the edge clamp and the falling branch.
        this.isUnderInfluence = false;
    }

    public void PickUp() // lets tell it that its under an influence that it needs to toe the line for.
    {
        this.isUnderInfluence = true;
    }

    private JigsawPieceGO GetRoot()
    {   
        if ( this.transform.parent.GetComponent<JigsawPieceGO>() != null)
            {
            return this.transform.parent.GetComponent<JigsawPieceGO>();
            }
        else
        {
            return this;
        }
    }   

    /// <summary>
    /// Average world position of this transform and all its descendants, each counted equally
    /// whatever its size. The count is at least 1 because the piece's own transform is included.
    /// </summary>
    private Vector3 GetCenterOfMass()
    {
        float i = 0;

        Vector3 ret = new Vector3();

        Transform[] transforms = GetComponentsInChildren<Transform>();
        foreach(Transform t in transforms)
        {
            ret += t.position;
            i++;
        }

        return ret/i;


    }

    void OnDrawGizmos()
    {
        // Only top-level pieces draw gizmos.
        if (this.transform.parent.GetComponent<JigsawPieceGO>() != null)
        {
            return;
        }
        Gizmos.color = new Color32(255, 0, 0, 125);
        Gizmos.DrawSphere(GetCenterOfMass(), 0.15f);

        

        Gizmos.color = new Color32(255, 0, 255, 100);

        // Re-centers the cached box on the current position, and so also changes the bounds field.
        bounds.center = this.transform.position - boundsOffset;

        Gizmos.DrawCube(bounds.center, bounds.size);
    }
}
