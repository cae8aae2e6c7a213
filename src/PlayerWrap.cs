/*
 * Wraps the object around a rectangle centred on the world origin, moving it to the opposite side
 * once it passes half the width or height.
 */
using UnityEngine;

public class PlayerWrap : MonoBehaviour
{
    public float mapWidth = 20f;  // larghezza visibile al player
    public float mapHeight = 10f; // altezza visibile al player

    void Update()
    {
        Vector3 pos = transform.position;
        bool wrapped = false;

        if (pos.x > mapWidth / 2f)
        {
            // With width 20, x = 10.3 becomes -9.7.
            pos.x -= mapWidth;
            wrapped = true;
        }
        else if (pos.x < -mapWidth / 2f)
        {
            pos.x += mapWidth;
            wrapped = true;
        }

        if (pos.y > mapHeight / 2f)
        {
            pos.y -= mapHeight;
            wrapped = true;
        }
        else if (pos.y < -mapHeight / 2f)
        {
            pos.y += mapHeight;
            wrapped = true;
        }

        if (wrapped)
        {
            transform.position = pos;
        }
    }
}
