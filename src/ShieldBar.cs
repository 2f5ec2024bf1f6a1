/*
 * Rebuilds the row of shield icons whenever ShieldCount differs from the count last drawn. It
 * destroys every child of the container and creates one prefab per shield at a fixed x offset.
 * Because it also runs in edit mode, DestroyImmediate is used so the row updates in the editor.
 */
using System.Collections;
using UnityEngine;
using TMPro;

/// <summary>
/// shield component that will draw the shields on the bottom bar in a roullete
/// </summary>
[ExecuteInEditMode]
public class ShieldBar : MonoBehaviour
{
    public GameObject ShieldsContainerObject;
    public GameObject ShieldPrefab;
    public GameObject shieldHitParticleSystem;

    public int ShieldCount = 0;
    private int m_oldShieldCount = 0;

    public int MaxNumberOfShields = 3;
    /// <summary>
    /// Local x offsets for shields 1 to 3. GetShieldPosition indexes this array by the shield
    /// number minus one, so valid numbers are 1 to 3.
    /// </summary>
    private float[] ShieldXOffsets = { 0, 0.334f, 0.668f };

    //Get the local position of a shield by number 1-3
    public Vector3 GetShieldPosition(int shieldNum)
    {
        return new Vector3(ShieldXOffsets[shieldNum - 1], 0, 0);
    }

    public Vector3 GetWorldSpacePosition(int shieldNum)
    {
        Vector3 v = GetShieldPosition(shieldNum);
        v = ShieldsContainerObject.transform.TransformPoint(v);
        return v;
    }

    void Start()
    {
    }

    void Update()
    {
        if (ShieldCount != m_oldShieldCount)
        {
            // Children are collected first, so the container is not modified while its transform
            // is being enumerated.
            ArrayList garbage = new ArrayList();
            foreach (Transform t in ShieldsContainerObject.transform)
            {
                garbage.Add(t.gameObject);
            }
            foreach (GameObject g in garbage)
            {
                DestroyImmediate(g);
            }
            m_oldShieldCount = ShieldCount;
            for (int i = 0; i < ShieldCount; i++)
            {
                Vector2 v = GetShieldPosition(i + 1);
                
                GameObject g = (GameObject)GameObject.Instantiate(ShieldPrefab);
                g.transform.parent = ShieldsContainerObject.transform;
                g.transform.localPosition = v;
            }
        }
    }
}
