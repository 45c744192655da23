/*
 * On startup, either shows the snow object and puts the snow texture on the garage's shared
 * material within a fixed calendar window, or restores the default texture, which changes every
 * renderer sharing that material.
 */
using System;
using UnityEngine;

public class NewYear : MonoBehaviour
{
    public GameObject snowGo;
    public Renderer garage;
    public Texture2D defaultTexture;
    public Texture2D snowTexture;

    void Awake()
    {
        if (DateTime.Now <= new DateTime(2013, 12, 25) || DateTime.Now >= new DateTime(2014, 1, 15))
        {
            garage.sharedMaterial.mainTexture = defaultTexture;
        }
        else
        {
            snowGo.SetActive(true);
            garage.sharedMaterial.mainTexture = snowTexture;
        }
    }
}
