/*
 * Runs a slingshot with three states (ready, aiming, inactive) that drive the post animators, the
 * reload sound and whether the band mesh is shown. Each UpdateSlingMesh call rebuilds the band as
 * a ribbon through the left post, the ball and the right post. It builds the ribbon in the main
 * camera's screen space, then places it in the world one unit in front of that camera. Start must
 * run first, because InitMesh allocates the arrays that UpdateSlingMesh fills.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class Sling : MonoBehaviour
{
    public GameObject LeftSlingPost;
    public GameObject RightSlingPost;
    public AudioClip reloadSound;
    public Image AimCurrent, AimPrev;
    
    private Animator LeftSlingPostAnim;
    private Animator RightSlingPostAnim;
    public MeshFilter SlingMesh;
    public Canvas canvas;

    public Vector3 initPostTopLeftPoint;
    public Vector3 initPostTopRightPoint;
    /// <summary>
    /// Samples along the band; the mesh holds two vertices per sample, one for each edge.
    /// </summary>
    int numPoints = 48;

    Vector3[] requiredVerts;
    Vector3[] lineVerts;
    float[] offsets;
    Vector3[] meshVerts;
    Vector2[] uvs;
    Vector3[] norms;

    public Vector3 slingLeft;
    public Vector3 slingRight;
    float slingMaxWidth;

    // Use this for initialization
    void Start()
    {
        InitMesh();
        LeftSlingPostAnim = LeftSlingPost.GetComponent<Animator>();
        RightSlingPostAnim = RightSlingPost.GetComponent<Animator>();

        // Set directly rather than through setState, so no reload sound or animator parameters
        // fire at startup.
        state_ = SlingState.STATE_READY;

        initPostTopLeftPoint = LeftSlingPost.transform.Find("top").transform.position;
        initPostTopRightPoint = RightSlingPost.transform.Find("top").transform.position;
    }

    public enum SlingState
    {
        STATE_READY,
        STATE_INACTIVE,
        STATE_AIMING
    };
    
    SlingState state_;
    public SlingState getState()
    {
        return state_;
    }
    
    public void setState(SlingState state)
    {
        // Setting the same state again does nothing, so the reload sound cannot replay.
        if (state_ == state)
            return;
        
        if (state == SlingState.STATE_READY)
        {
            
            AudioManager.Instance.PlaySound(reloadSound, 0);
            
            setAnimationBool("isAiming", false);
            setAnimationBool("isActive", true);
            ShowSling(false);
        }
        else if (state == SlingState.STATE_AIMING)
        {
            setAnimationBool("isAiming", true);
            ShowSling(true);
        }
        else if (state == SlingState.STATE_INACTIVE)
        {
            ShowSling(false);
            setAnimationBool("isActive", false);
            
            LeftSlingPostAnim.SetTrigger("ballLaunch");
            RightSlingPostAnim.SetTrigger("ballLaunch");
        }

        // Stored only after the transition work, so the check above compares against the previous
        // state.
        state_ = state;
    }

    void setAnimationBool(string anim, bool value)
    {
        LeftSlingPostAnim.SetBool(anim, value);
        RightSlingPostAnim.SetBool(anim, value);
    }

    void InitMesh()
    {
        MeshFilter mf = SlingMesh;
        Mesh mesh = new Mesh();
        mf.mesh = mesh;

        requiredVerts = new Vector3[3];
        lineVerts = new Vector3[numPoints];
        offsets = new float[numPoints];
        // Layout: index i is one edge of sample i and i + numPoints the opposite edge.
        meshVerts = new Vector3[lineVerts.Length * 2];
        uvs = new Vector2[meshVerts.Length];
        norms = new Vector3[meshVerts.Length];
    }

    public void UpdateSlingMesh(Vector3 diffFromCenter, float ballToCamMaxDist, Vector3 ballPos)
    {
        Camera sceneCamera = canvas.worldCamera;
        Vector3 leftTopPoint = LeftSlingPost.transform.Find("top").transform.position;
        Vector3 leftBottomPoint = LeftSlingPost.transform.Find("bottom").transform.position;
        Vector3 rightTopPoint = RightSlingPost.transform.Find("top").transform.position;
        Vector3 rightBottomPoint = RightSlingPost.transform.Find("bottom").transform.position;

        // Post points go through the canvas camera to screen coordinates, then along a main-camera
        // ray to ballToCamMaxDist, so they sit at the ball's depth.
        Vector3 topview = Camera.main.ScreenPointToRay(sceneCamera.WorldToScreenPoint(leftTopPoint)).GetPoint(ballToCamMaxDist);
        Vector3 bottomview = Camera.main.ScreenPointToRay(sceneCamera.WorldToScreenPoint(leftBottomPoint)).GetPoint(ballToCamMaxDist);
        Vector3 newrighttopview = Camera.main.ScreenPointToRay(sceneCamera.WorldToScreenPoint(rightTopPoint)).GetPoint(ballToCamMaxDist);
        Vector3 newrightbottomview = Camera.main.ScreenPointToRay(sceneCamera.WorldToScreenPoint(rightBottomPoint)).GetPoint(ballToCamMaxDist);

        // Post height in world units (diff) and in screen pixels (slingMaxWidth); the pixel value
        // sets the band's half-width.
        float diff = newrighttopview.y - newrightbottomview.y;
        slingMaxWidth = Camera.main.WorldToScreenPoint(newrighttopview).y - Camera.main.WorldToScreenPoint(newrightbottomview).y;

        // Drops both band ends by half the post height, so the band starts partway down each post
        // top.
        slingLeft = topview - Camera.main.transform.up * diff / 2;
        slingRight = newrighttopview - Camera.main.transform.up * diff / 2;
        Vector3 midPoint = ballPos;

        // Screen-space control points whose z is the distance from the camera.
        requiredVerts[0] = Camera.main.WorldToScreenPoint(slingLeft);
        requiredVerts[1] = Camera.main.WorldToScreenPoint(midPoint);
        requiredVerts[2] = Camera.main.WorldToScreenPoint(slingRight);

        float fullWidth = slingMaxWidth;

        // The middle narrows as diffFromCenter grows, then is clamped to 50%-75% of full width:
        // magnitude 0 gives 0.75, magnitude 1 gives 0.5.
        float betweenWidth = (slingMaxWidth) * (1 - diffFromCenter.magnitude * 0.5f);
        betweenWidth = Mathf.Clamp(betweenWidth, slingMaxWidth * 0.5f, slingMaxWidth * 0.75f);

        float v = 0;
        for (int i = 0; i < lineVerts.Length; i++)
        {
            lineVerts[i] = iTween.PointOnPath(requiredVerts, v); //get list of ponts on slingshot path.
            // v is advanced before the widths are computed, so each width uses the next sample's
            // fraction; with 48 points the step is 1/47.
            v += 1.0f / (lineVerts.Length - 1);             //increament V (used to balance vertex on the path)

            // The first half tapers from full to middle width and the second half widens back. At
            // i=24, v=25/47, so t is about 0.06 and the width is near betweenWidth.
            if (i < lineVerts.Length / 2)
            {
                offsets[i] = Mathf.Lerp(fullWidth, betweenWidth, v * 2);
            }
            else
            {
                offsets[i] = Mathf.Lerp(betweenWidth, fullWidth, v * 2 - 1);
            }
        }

        Mesh mesh = SlingMesh.mesh;
        Vector3[] verts = meshVerts;
        int[] tris = new int[lineVerts.Length * 2 * 3];
        int triIndex = 0;

        int x = lineVerts.Length;
        for (int i = 0; i < lineVerts.Length - 1; i++)
        {
            Vector3 forward = lineVerts[i + 1] - lineVerts[i];
            // Rotates the segment direction 90 degrees in the screen XY plane to push the two
            // edges apart.
            Vector3 normal90 = new Vector3(forward.y, -forward.x, forward.z);
            Vector3 offset = offsets[i] * normal90.normalized;
            verts[i] = lineVerts[i] - offset;
            verts[i + x] = lineVerts[i] + offset;

            // Each segment is a quad of two triangles between samples i and i+1 on both edges.
            tris[triIndex++] = i;
            tris[triIndex++] = i + x;
            tris[triIndex++] = i + x + 1;

            tris[triIndex++] = i;
            tris[triIndex++] = i + x + 1;
            tris[triIndex++] = i + 1;
        }

        // The last sample has no next point, so it reuses the previous segment's direction.
        Vector3 forward1 = lineVerts[lineVerts.Length - 1] - lineVerts[lineVerts.Length - 2];
        Vector3 n90 = new Vector3(forward1.y, -forward1.x, forward1.z);
        Vector3 offset1 = offsets[lineVerts.Length - 1] * n90.normalized;
        verts[lineVerts.Length - 1] = lineVerts[lineVerts.Length - 1] - offset1;
        // verts.Length - 1 is x + numPoints - 1, the far edge of the last sample.
        verts[verts.Length - 1] = lineVerts[lineVerts.Length - 1] + offset1;

        for (int i = 0; i < verts.Length; i++)
        {
            // Turns each screen-space vertex back into a world point one unit along its camera
            // ray.
            Ray ray = Camera.main.ScreenPointToRay(verts[i]);
            verts[i] = (Vector3)ray.GetPoint(1.0f);
        }

        Vector3[] norms = this.norms;
        // Camera position in this object's local space; the normals point toward it.
        Vector3 eyePos = transform.InverseTransformPoint(Camera.main.transform.position);
        for (int i = 0; i < lineVerts.Length; i++)
        {
            Vector3 nn = (eyePos - verts[i]).normalized;
            norms[i * 2] = norms[i * 2 + 1] = nn;
        }


        Vector2[] uvs = this.uvs;
        for (int i = 0; i < lineVerts.Length; i++)
        {
            // u runs 0 to 1 along the band; v is 0 on the first edge and 1 on the second.
            uvs[i] = uvs[i + x] = new Vector2((float)i / (lineVerts.Length - 1), 0);
            uvs[i + x].y = 1;
        }

        // Vertices are assigned before triangles so that, on the first call, the indices refer to
        // vertices the mesh already holds.
        mesh.vertices = verts;
        mesh.uv = uvs;
        mesh.normals = norms;
        mesh.triangles = tris;
    } //EOM

    private void ShowSling(bool show)
    {
        SlingMesh.gameObject.SetActive(show);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        // Before Start, meshVerts is null and nothing is drawn; the stored points are treated as
        // local to this object.
        Vector3[] verts = meshVerts;
        if (meshVerts != null)
        for (int i = 0, n = meshVerts.Length; i < n; i++)
        {
            Gizmos.DrawSphere(gameObject.transform.TransformPoint(new Vector3(verts[i].x, verts[i].y, verts[i].z)), .01f);
        }
    }
} //EOC
