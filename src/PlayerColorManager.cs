/*
 * Maps a player index to a color: 0 is red, 1 is blue, and any other index, negatives included, is
 * white.
 */
using UnityEngine;

public static class PlayerColorManager
{
    public static Color GetPlayerColor(int index)
    {
        switch(index)
        {
            case 0: return Color.red;
            case 1: return Color.blue;
            default: return Color.white;
        }
    }
}
