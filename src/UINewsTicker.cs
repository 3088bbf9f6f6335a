/*
 * TProp stores a bound RectTransform and its bind time so elapsed time can be read; TSlime only
 * holds an Image.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.RectTransform;

public class TProp : MonoBehaviour
{
    public RectTransform Slime;
    float bindTime;

    public float TimeSinceBound
    {
        get
        {
            return Time.time - bindTime;
        }
    }

    public void Bind(RectTransform slime)
    {
        Slime = slime;
        bindTime = Time.time;
    }

    public void Update()
    {
    }
}

public class TSlime : MonoBehaviour
{
    public Image Image;
}
