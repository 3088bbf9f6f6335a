/*
 * Moves the object back and forth along its local X axis, hopping and rocking as it goes. Each
 * trip aims at a random point within MinX..MaxX of where the object started. A trip waits a short
 * random delay, eases toward the target, and then clears its state so the next Update picks a new
 * target.
 */
using UnityEngine;

public class ConstructionWaddle : MonoBehaviour
{
    Vector3 localPos;
    public float MinX = -5;
    public float MaxX = 5;

    /// <summary>
    /// The three target fields use -1 as "no trip planned", and Update starts a new trip whenever
    /// targetT is -1.
    /// </summary>
    float targetX = -1f;
    float targetT = -1f;
    float targetD = -1f;

    public void Awake()
    {
        localPos = transform.localPosition;
    }

    public void Update()
    {
        Vector3 pos = transform.localPosition;

        // Update state
        if (targetT == -1)
        {
            targetX = localPos.x + Random.Range(MinX, MaxX);
            // Random.Range with int arguments gives a whole-second delay of 0 to 4. While disp is
            // still negative, progress clamps to 0, so the object stays flat and does not tilt.
            targetT = Time.time + Random.Range(0, 5);
            // Trip duration is the distance divided by 60, so a 6-unit move takes 0.1 seconds.
            targetD = Mathf.Abs((targetX - pos.x) / 60);
        }

        // Update waddle motion
        float disp = Time.time - targetT;
        float progress = Mathf.Clamp01(disp / targetD);
        pos.x = Mathf.Lerp(pos.x, targetX, Easing.StatefulPowerInOut(disp, Time.deltaTime, targetD, 1.2f));

        // phase is 0 at both ends of the trip and peaks at 0.25 halfway, so the hop and the tilt
        // fade in and out.
        float phase = progress * (1 - progress);
        float wobble = Mathf.Sin(disp * 20);
        pos.y = localPos.y + 20 * phase * (1 - Mathf.Abs(wobble));
        transform.localPosition = pos;
        transform.localRotation = Quaternion.AngleAxis(15 * wobble * phase, Vector3.forward);

        if (Time.time - targetT >= targetD)
        {
            targetT = -1;
        }
    }

    public void OnDrawGizmosSelected()
    {
        using(new GizmosExt.GizmosMatrix(transform.localToWorldMatrix))
            Gizmos.DrawWireCube(new Vector3(MaxX + MinX, 0, 0) / 2, new Vector3(MaxX - MinX, 1, 1));
    }
}
