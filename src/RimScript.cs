using UnityEngine;

// Enabled on a rim that came off: it fades the rim out and removes it.
public class RimScript : MonoBehaviour
{
    float fade = 1;

    void Update()
    {
        // Alpha falls from 1 to 0 over one second; clamping keeps it in range on the frame where
        // fade goes negative.
        fade -= Time.deltaTime;
        GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, Mathf.Clamp01(fade));
        if (fade <= 0)
        {
            Destroy(gameObject);
        }
    }
}
