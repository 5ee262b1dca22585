using UnityEngine;

public class Overlay : MonoBehaviour {
    public Texture2D overlay;
    public Texture2D hole;
    public Material material;
    float holeWidth;
    float holeHeight;

    public AnimationCurve scale;

    public float duration = 1;

    //distance at which the iris is totally shut
    float maxX;
    float maxY;

    //nullish things that just needs to be passed in the DrawTexture functiom
    int border = 0;

    //the four rectangles that surround the point in the middle
    Rect topRect;
    Rect middleRect;
    Rect bottomRect;
    Rect leftRect;
    Rect rightRect;

    float elapsedTime = 0;
    /// <summary>
    /// Negative start gives a half-second delay, counted after the effect ends, before a closing
    /// effect hides the object.
    /// </summary>
    float extraTime = -0.5f;
    
    public Vector2 target;

    static Overlay instance;

    void Awake()
    {
        instance = this;
        // Stays inactive until IrisEffect is called.
        gameObject.SetActive(false);

        maxX = hole.width;
        maxY = hole.height;

        //make sure we have our own material and not share it with other objects
        material = (Material)Instantiate(material);
    }

    bool fadeIn = false;

    public static float effectDuration
    {
        get { return instance.duration; }
    }

    public static void IrisEffect(Vector2 target, bool fadeIn)
    {
        instance.gameObject.SetActive(true);

        if (fadeIn)
        {
            instance.elapsedTime = 0;
        }
        else
        {
            // Starting just under duration keeps elapsedTime inside the animating range so the
            // reverse run begins at once.
            instance.elapsedTime = instance.duration - 0.01f;
        }

        instance.target = target;
        instance.fadeIn = fadeIn;
        instance.extraTime = -0.5f;
    }

    public static bool animating
    {
        // Zero is excluded, so a closing effect that has counted down to 0 reports not animating.
        get { return instance.elapsedTime <= instance.duration && instance.elapsedTime > 0; }
    }

    void OnGUI()
    {
        // OnGUI runs several times per frame; restricting to Repaint stops time advancing more
        // than once per frame.
        if(Event.current.type != EventType.Repaint)
        {
            return;
        }

        if (elapsedTime <= duration && elapsedTime >= 0)
        {
            if (fadeIn)
            {
                elapsedTime += Time.deltaTime;
            }
            else
            {
                elapsedTime -= Time.deltaTime;
            }

            if (elapsedTime > 0)
            {
                // Curve input is normalised time, e.g. 0.5 s of a 1 s duration evaluates scale at
                // 0.5.
                holeWidth = maxX * scale.Evaluate(elapsedTime / duration);
                holeHeight = maxY * scale.Evaluate(elapsedTime / duration);
            }
            else
            {
                holeWidth = maxX * scale.Evaluate(0);
                holeHeight = maxY * scale.Evaluate(0);
            }

            //define an area that will fade out towards the end
            float fadeOutRange = duration * 0.95f;

            // Alpha drops over the last 5% of duration; with duration 1 it goes from 1 at 0.95 s
            // to 0 at 1 s.
            if (elapsedTime > fadeOutRange)
            {
                //fade out towards the end of the effect
                material.color = new Color(1, 1, 1, Mathf.Lerp(1, 0, (elapsedTime - fadeOutRange) / (duration - fadeOutRange)));
            }
            else
            {
                material.color = new Color(1, 1, 1, 1);
            }

            //the middle circle thing
            middleRect = new Rect(target.x - holeWidth * 0.5f, target.y - holeHeight * 0.5f, holeWidth, holeHeight);

            //the surrounding rects
            topRect = new Rect(0, 0, Screen.width, middleRect.y);
            bottomRect = new Rect(0, middleRect.yMax, Screen.width, Screen.height - middleRect.yMax);
            leftRect = new Rect(0, middleRect.y, middleRect.x, middleRect.height);
            rightRect = new Rect(middleRect.xMax, middleRect.y, Screen.width - middleRect.xMax, middleRect.height);
        }
        else
        {
            material.color = new Color(1, 1, 1, 1);

            extraTime += Time.deltaTime;
            // A fade-in hides at once when finished; a fade-out keeps the covered screen until
            // extraTime passes 0.
            if (fadeIn || extraTime > 0)
			{
                gameObject.SetActive(false);
			}

        }

        //draw the center circle
        Graphics.DrawTexture(middleRect, hole, border, border, border, border, material);

        //draw the rest of the surrounding stuff
        Graphics.DrawTexture(topRect, overlay, border, border, border, border, material);
        Graphics.DrawTexture(bottomRect, overlay, border, border, border, border, material);
        Graphics.DrawTexture(leftRect, overlay, border, border, border, border, material);
        Graphics.DrawTexture(rightRect, overlay, border, border, border, border, material);
    }
}
