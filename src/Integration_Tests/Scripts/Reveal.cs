/*
 * Drives a dissolve test: Space activates the fx objects and starts raising DissolveAmount on
 * targetImage's shared material from 0 toward 1, and R turns everything off and sets the value
 * back to 0.
 */
using UnityEngine;

public class Reveal : MonoBehaviour
{
    public GameObject[] fx;
    public GameObject targetImage;
    private float t;
    private bool isKeyDown;
    public float lerpSpeed;

    void Start()
    {
        Reset();
    }

    private void Reset()
    {
        isKeyDown = false;
        t = 0;
        foreach (var f in fx)
        {
            f.SetActive(false);
        }
        // sharedMaterial is the material asset itself, so every renderer using it sees this value.
        targetImage.GetComponent<SpriteRenderer>().sharedMaterial.SetFloat("DissolveAmount", 0);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            foreach (var f in fx)
            {
                f.SetActive(true);
            }
            isKeyDown = true;
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            Reset();
        }

        if(!isKeyDown) return;
        targetImage.GetComponent<SpriteRenderer>().sharedMaterial.SetFloat("DissolveAmount", Mathf.Lerp(0, 1, t));
        // Mathf.Lerp clamps t to 0..1, so the value holds at 1; with lerpSpeed 1, t reaches 1
        // after about 1.1 seconds.
        t += 0.9f * Time.deltaTime * lerpSpeed;
    }
}
