/*
 * Formats seconds as mm:ss.hh, truncating to hundredths: 75.678 becomes 7567 and then "01:15.67".
 */
using UnityEngine;

public class FormatSecondsScript : MonoBehaviour
{
    public string FormatSeconds(float elapsed)
    {
        int d = (int)(elapsed * 100.00f);
        int minutes = d / (60 * 100);
        int seconds = (d % (60 * 100)) / 100;
        int hundredths = d % 100;
        return string.Format("{0:00}:{1:00}.{2:00}", minutes, seconds, hundredths);
    }
}
