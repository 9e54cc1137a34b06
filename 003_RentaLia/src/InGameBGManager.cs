/*
 * Scales a sprite so it fills the orthographic camera on this GameObject. It first stretches the
 * sprite to the camera height, then enlarges it to the view width if it is still too narrow.
 * Update resizes once when the current chapter theme has background images, and again whenever the
 * screen size changes.
 */
using UnityEngine;

public class InGameBGManager : MonoBehaviour {

    public SpriteRenderer Spr;
    
    private bool isSetup=false;

    /// <summary>
    /// These start at zero, so the first Update sees a size change and resizes at once, even before
    /// the chapter is ready.
    /// </summary>
    private int lastScreenWidth=0;
    private int lastScreenHeight=0;

    void Start () 
    {
    
    }
    
    // Update is called once per frame
    void Update () 
    {
        if (isSetup == false && Manager.Instance && Chapter.CurrentChapter && Chapter.CurrentChapter.chapterTheme.BGImages.Count > 0) {
            ResizeBG();
            isSetup = true;
        }
        
        if(lastScreenWidth!=Screen.width || lastScreenHeight!=Screen.height)
        {
            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;
            ResizeBG();
        }
    }
    
    void ResizeBG()
    {
        if(Spr) {
            Camera cam = GetComponent<Camera>();
            
            // If there is no camera on this GameObject, the sprite keeps its current scale.
            if(cam) {
                float objW = Spr.sprite.bounds.size.x;
                float objH = Spr.sprite.bounds.size.y;
                
                float camH = cam.orthographicSize * 2.0f;
                float camW = camH / Screen.height * Screen.width; /* pantalla horizontal */
                
                int tilecount = 1;
                
                if(tilecount>0)
                {
    
                    Vector3 adjust = new Vector3(1.0f, camH / objH / tilecount, 1.0f);
                    Spr.transform.localScale = adjust;
                }
                
                // On a 1920x1080 screen with orthographicSize 5, camH is 10 and camW is about
                // 17.78. A 10x10 sprite gets scale (1, 1) first, which is too narrow. X then
                // becomes 1.778, and Y is multiplied by the same factor because X was 1.
                if (objW * Spr.transform.localScale.x < camW) {
                    
                    float num_vertical = camW / objW; /* Define el porcentaje factor de escala en W */

                    float adjWComale = num_vertical / Spr.transform.localScale.x;

                    Spr.transform.localScale = new Vector3(num_vertical, 
                                                           Spr.transform.localScale.y * adjWComale, 
                                                           Spr.transform.localScale.z);
                    
                }
            }        
        }
    }
}
