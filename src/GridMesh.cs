/*
 * Builds a square grid of gray lines as a line-topology mesh and grows it as the main camera nears
 * its far edges. Draw lays out the lines from Size, Spacing and the offsets. Update checks the
 * camera each frame and, if the view would pass Size, enlarges Size and redraws.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class GridMesh : MonoBehaviour
{
    public float Size = 5;
    public float Spacing = 1;
    public float xOffset;
    public float yOffset;
    private float screenRatio;

    private void Awake()
    {
        Draw();
        screenRatio = (float)Screen.width / Screen.height;
    }

    public void Draw()
    {
        MeshFilter mf = gameObject.GetComponent<MeshFilter>();
        Mesh m = new Mesh();

        List<Vector3> verts = new List<Vector3>();
        List<int> lines = new List<int>();

        // Example: Size 5 and Spacing 1 give 5 lines each way at 0 to 4, each spanning 0 to 5; no
        // line is placed at Size itself.
        int nlines = (int)(Size / Spacing);

        for (int i = 0; i < nlines; i++)
        {
            verts.Add(new Vector3(i * Spacing + xOffset, yOffset, 0));
            verts.Add(new Vector3(i * Spacing + xOffset, Size + yOffset, 0));
            lines.Add(4 * i);
            lines.Add(4 * i + 1);

            verts.Add(new Vector3(xOffset, i * Spacing + yOffset, 0));
            verts.Add(new Vector3(Size + xOffset, i * Spacing + yOffset, 0));
            lines.Add(4 * i + 2);
            lines.Add(4 * i + 3);
        }

        m.vertices = verts.ToArray();
        m.SetIndices(lines.ToArray(), MeshTopology.Lines, 0);

        mf.mesh = m;

        MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();

        // A new mesh and material are created on each call; Update destroys the old ones first.
        mr.material = new Material(Shader.Find("Sprites/Default"));
        mr.material.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    }

    public void Update()
    {
        Camera camera = Camera.main;
        // Only growth toward positive x and y is checked, with the view extent taken as twice the
        // orthographic size (times the aspect for width). Size grows by one orthographic size per
        // frame until the view fits.
        if(camera.transform.position.x - xOffset + camera.orthographicSize * screenRatio * 2 > Size || camera.transform.position.y - yOffset + camera.orthographicSize * 2 > Size)
        {
            Size += camera.orthographicSize;
            Destroy(GetComponent<MeshFilter>().mesh);
            Destroy(GetComponent<MeshRenderer>().material);
            Draw();
        }
    }
}
