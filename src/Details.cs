/*
 * Holds the body and tire texture options for customisation, prices them from a base price, and
 * puts the chosen texture onto the body or tire material.
 */
using UnityEngine;

public class Details : MonoBehaviour
{
    public Material bodyMat;
    public Material tireMat;

    [System.Serializable]
    public class CustomizeTexture
    {
        public Texture mTexture;
        [HideInInspector]
        public int price;
        public bool bought;
    }

    public CustomizeTexture[] bodyTextures;
    public CustomizeTexture[] tireTextures;
    [HideInInspector]
    public int targetPrice;

    [HideInInspector]
    public int bodyCurrentText;
    [HideInInspector]
    public int tireCurrentText;

    public void SetTextureDefaultValue(int price)
    {
        targetPrice = price;
        // Index 0 keeps its price of 0. Integer division comes first, so a price of 1004 gives
        // body prices 200, 400, … and tire prices 100, 200, ….
        for (int i = 1; i < bodyTextures.Length; i++)
        {
            bodyTextures[i].price = targetPrice / 5 * i;
        }

        for (int i = 1; i < tireTextures.Length; i++)
        {
            tireTextures[i].price = targetPrice / 10 * i;
        }
    }

    public void BodyChangeTextures(int select)
    {
        // The texture is set on the material itself, so every renderer sharing bodyMat changes.
        // select must be a valid index into the array.
        bodyMat.SetTexture("_MainTex", bodyTextures[select].mTexture);
    }

    public void TireChangeTextures(int select)
    {
        tireMat.SetTexture("_MainTex", tireTextures[select].mTexture);
    }
}
