/*
 * Handles one connector on a piece. When asked to join, it checks that its partner plug is roughly
 * aligned and close by, then animates this plug's parent piece onto the partner and merges the two
 * pieces into one hierarchy. Each plug's parent is expected to carry a JigsawPieceGO, and both
 * pieces stay locked while the snap runs. At the end both plug objects are destroyed and the
 * merged piece's bounds are recalculated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JigsawPlugLogic : MonoBehaviour
{
    public int id;
    public JigsawPlugLogic matchingPlug;
    public Vector3 direction;

    public bool doNotCull = false;

    public JigsawPlugLogic setId(int id)
    {
        this.id = id;
        return this;
    }

    /// <summary>
    /// Returns false and changes nothing unless the z-rotation gap is at most 45 degrees and the
    /// distance in the xy plane is at most 0.35. On success it returns true at once, and the snap
    /// plays out over the following frames.
    /// </summary>
    public bool AttemptJoin()
    {
        // angle check!
        float deltaAngle = Mathf.Abs(matchingPlug.transform.eulerAngles.z - this.transform.eulerAngles.z);
        // Folds the gap into the range 0 to 180: plugs at 350 and 10 degrees differ by 340, which
        // becomes 20 and passes.
        while (deltaAngle > 180)
        {
            deltaAngle = 360 - deltaAngle;
        }

        if (deltaAngle > 45)
            return false;

        // position check!

        Vector3 distance = (matchingPlug.transform.position - this.transform.position);

        // Depth is ignored, so a piece at a different z can still join.
        distance.z = 0;

        if (distance.magnitude > 0.35f)
            return false;

        StartCoroutine(StartSnap());

        return true;
    }

    IEnumerator StartSnap()
    {
        Debug.DrawLine(this.transform.position, this.transform.position + this.direction * 10, Color.red, 4);
        Debug.DrawLine(this.transform.position, this.transform.position + new Vector3(this.direction.y, this.direction.x, 0) * 2, Color.green, 4);
        GameObject root = this.transform.parent.gameObject;
        JigsawPieceGO rootJigsawPiece = root.GetComponent<JigsawPieceGO>();
        JigsawPieceGO matchingPiece = matchingPlug.transform.parent.GetComponent<JigsawPieceGO>();
        root.tag = "compound";

        Quaternion start = root.transform.rotation;
        // The first phase aims 15 degrees past the target rotation along the plug direction, which
        // gives a tilt; flat pieces use the exact rotation.
        Quaternion end = Quaternion.Euler(matchingPlug.transform.rotation.eulerAngles + new Vector3(this.direction.y, -this.direction.x) * 15);

        if (!rootJigsawPiece.is3d)
        {
            end = matchingPlug.transform.rotation;
        }

        matchingPiece.locked = true;
        rootJigsawPiece.locked = true;
        
        Vector3 distance = (matchingPlug.transform.position - this.transform.position);

        Vector3 startPos = root.transform.position;
        Vector3 endPos = root.transform.position + distance;
        // The first phase keeps the current depth, while realEndPos keeps the full offset,
        // including z, for the second phase.
        endPos.z = startPos.z;

        Vector3 realEndPos = root.transform.position + distance;

        // Each loop advances i by 7 x deltaTime, about 0.12 per frame at 60 fps, so a phase takes
        // about nine frames. The loop stops before i reaches 1, so the final pose is set after the
        // second loop.
        for (float i = 0.0f; i < 1.0f; i += Time.deltaTime * 7)
        {
            yield return new WaitForEndOfFrame();
            root.transform.rotation = Quaternion.Slerp(start, end, TinyTween.ScaleFuncs.SineEaseOut(i));
            root.transform.position = Vector3.Lerp(startPos, endPos, TinyTween.ScaleFuncs.SineEaseOut(i));
        }

        start = root.transform.rotation;
        end = matchingPlug.transform.rotation; 

        startPos = root.transform.position;
        endPos = realEndPos;

        for (float i = 0.0f; i < 1.0f; i += Time.deltaTime * 7)
        {
            yield return new WaitForEndOfFrame();
            root.transform.rotation = Quaternion.Slerp(start, end, TinyTween.ScaleFuncs.SineEaseIn(i));
            root.transform.position = Vector3.Lerp(startPos, endPos, TinyTween.ScaleFuncs.SineEaseIn(i));
        }

        root.transform.rotation = end;
        root.transform.position = endPos;

        // Rotating the root moves this plug, so the gap is measured again and closed by a faster
        // pass and then an exact step.
        distance = (matchingPlug.transform.position - this.transform.position);
        if (distance.magnitude > 0.01f)
        {
            startPos = root.transform.position;
            endPos = root.transform.position + distance;
            for (float i = 0.0f; i < 1.0f; i += Time.deltaTime * 15)
            {
                yield return new WaitForEndOfFrame();
                root.transform.position = Vector3.Lerp(startPos, endPos, TinyTween.ScaleFuncs.SineEaseIn(i));
            }
        }
        distance = (matchingPlug.transform.position - this.transform.position);
        root.transform.position += distance;

        rootJigsawPiece.locked = false;
        rootJigsawPiece.Drop();
        matchingPiece.locked = false;

        // Puts the partner piece under this root, then makes every descendant a direct child of
        // the root so the root moves them all together.
        matchingPlug.transform.parent.parent = root.transform;

        Transform[] moveObjects = root.GetComponentsInChildren<Transform>();
        foreach (Transform obj in moveObjects)
        {
            obj.parent = root.transform;
        }

        // Both plugs are used up by the join; Unity destroys them at the end of the frame, so the
        // bounds recalculation below still runs.
        GameObject.Destroy(this.gameObject);
        GameObject.Destroy(matchingPlug.gameObject);

        rootJigsawPiece.RecalculateBounds();
    }
}
