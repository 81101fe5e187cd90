/*
 * Shows a level map and animates a marker from the previous level's node to the current one.
 * StartMap reads the node cells from the tilemap and orders them into a path. It then places the
 * marker, scrolls the map and starts a five-second timer. Update moves the marker along that
 * timer, plays a sound partway through, and hides the map and marker when the timer runs out.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class MapSystem : MonoBehaviour
{
    public GameObject mapObject;
    public GameObject miniPlayer;
    public UnityEngine.Tilemaps.Tilemap mapTileMap;
    public Sprite mapNode;
    public Sprite bossNode;

    public AudioClip selectAudio;

    float timer;

    Vector3 fromPos;
    Vector3 toPos;
    Vector3 startPos;

    bool doubleMove;

    public void StartMap()
    {
        mapObject.SetActive(true);
        miniPlayer.SetActive(true);
        List <Utils.SpriteLocations> normalList = Utils.FindSprites(mapTileMap, mapNode);
        List <Utils.SpriteLocations> bossList = Utils.FindSprites(mapTileMap, bossNode);

        if (InputManager.Instance.GetMaxLevelIndex()+1 != normalList.Count+bossList.Count)
        {
            Debug.LogError("Map nodes ("+(normalList.Count+bossList.Count)+")and actual levels ("+(InputManager.Instance.GetMaxLevelIndex()+1)+") mismatch!");
        }

        timer = 5;
        List <Vector2Int> iList = new List<Vector2Int>();
        List <Vector2Int> pathList = new List<Vector2Int>();
        for (int i = 0; i < normalList.Count; i++)
        {
            iList.Add(new Vector2Int(normalList[i].x, normalList[i].y));
        }
        for (int i = 0; i < bossList.Count; i++)
        {
            iList.Add(new Vector2Int(bossList[i].x, bossList[i].y));
        }

        // OrderBy is a stable sort, so nodes that share an x keep the order FindSprites returned
        // them in. With no nodes, sList[0] below throws.
        var sList = iList.OrderBy(v => v.x).ToList();

        pathList.Add(sList[0]);
        sList.Remove(pathList[0]);
        Vector2Int pathVert = pathList[0];
        while (sList.Count > 0)
        {
            // A column of two or three nodes with the same x is walked starting from whichever end
            // is nearer in y to the last node taken. For example, with the last node at y 0 and a
            // column at y 5, 3, 1, the distances are 5 and 1, so the column is added as 1, 3, 5
            // and the walk continues from y 5.
            if (sList.Count >= 3 && sList[0].x == sList[1].x && sList[1].x == sList[2].x)
            {
                if (Mathf.Abs(sList[0].y-pathVert.y) > Mathf.Abs(sList[2].y-pathVert.y))
                {
                    pathList.Add(sList[2]);
                    pathList.Add(sList[1]);
                    pathList.Add(sList[0]);
                    pathVert = sList[0];
                    sList.RemoveAt(0);
                    sList.RemoveAt(0);
                    sList.RemoveAt(0);
                }
                else
                {
                    pathList.Add(sList[0]);
                    pathList.Add(sList[1]);
                    pathList.Add(sList[2]);
                    pathVert = sList[2];
                    sList.RemoveAt(0);
                    sList.RemoveAt(0);
                    sList.RemoveAt(0);
                }
                
            }
            else if (sList.Count >= 2 && sList[0].x == sList[1].x)
            {
                if (Mathf.Abs(sList[0].y-pathVert.y) > Mathf.Abs(sList[1].y-pathVert.y))
                {
                    pathList.Add(sList[1]);
                    pathList.Add(sList[0]);
                    pathVert = sList[0];
                    sList.RemoveAt(0);
                    sList.RemoveAt(0);
                }
                else
                {
                    pathList.Add(sList[0]);
                    pathList.Add(sList[1]);
                    pathVert = sList[1];
                    sList.RemoveAt(0);
                    sList.RemoveAt(0);
                }
                
            }
            else
            {
                pathVert = sList[0];
                pathList.Add(sList[0]);
                sList.RemoveAt(0);
            }
        }

        // The lower bound of 1 keeps posLevel-1 a valid index. For example, player level 0 still
        // animates from path node 0 to node 1.
        int posLevel = Mathf.Clamp(InputManager.Instance.GetPlayerLevelIndex(), 1, pathList.Count-1);

        toPos = mapTileMap.CellToWorld(new Vector3Int(pathList[posLevel].x, pathList[posLevel].y, 0)) + new Vector3(0.333f, 0.333f);
        fromPos = mapTileMap.CellToWorld(new Vector3Int(pathList[posLevel-1].x, pathList[posLevel-1].y, 0)) + new Vector3(0.333f, 0.333f);

        startPos = mapTileMap.CellToWorld(new Vector3Int(pathList[0].x, pathList[0].y, 0)) + new Vector3(0.333f, 0.333f);
        // When the move changes both x and y, Update runs it as an L shape: horizontal first, then
        // vertical.
        doubleMove = Mathf.Abs(toPos.x - fromPos.x) > 0.01f && Mathf.Abs(toPos.y - fromPos.y) > 0.01f;
        miniPlayer.transform.position = fromPos;

        AdjustScroll();
    }

    private void AdjustScroll()
    {
        // The view scrolls only once the marker is more than 5 units right of the first node. For
        // example, a marker 8 units right gives a distance of 3, so the map, marker, fromPos and
        // toPos all shift left by 3, which keeps the tween lined up with the shifted map.
        float distance = Mathf.Max(0, miniPlayer.transform.position.x - startPos.x - 5f);
        toPos.x -= distance;
        fromPos.x -= distance;
        mapObject.transform.position -= new Vector3(distance, 0f);
        miniPlayer.transform.position -= new Vector3(distance, 0f);
        startPos = miniPlayer.transform.position;
    }

    void Update()
    {
        if (timer > 0f)
        {
            float preTimer = timer;
            timer -= Time.deltaTime;
            // This works out to 3.5 minus timer, clamped. Starting from 5, the marker holds for
            // 1.5 s, moves during the next 1 s (timer 3.5 to 2.5), then rests at toPos until the
            // timer reaches 0.
            float alpha = Mathf.Clamp01(1f - (timer - 2.5f) / 1f);

            // Comparing with preTimer makes the sound fire on only the one frame where the timer
            // crosses 2.75, which is three quarters of the way through the move.
            if (preTimer > 2.75f && timer <= 2.75f)
            {
                InputManager.PlaySFX(selectAudio, true);
            }

            if (doubleMove)
            {
                if (alpha < 0.5f)
                {
                    miniPlayer.transform.position = Vector3.Lerp(fromPos, new Vector3(toPos.x, fromPos.y), alpha*2f);
                }
                else
                {
                    miniPlayer.transform.position = Vector3.Lerp(new Vector3(toPos.x, fromPos.y), toPos, (alpha-0.5f)*2f);
                }
            }
            else
            {
                miniPlayer.transform.position = Vector3.Lerp(fromPos, toPos, alpha);
            }
            

            if (timer <= 0f)
            {
                mapObject.SetActive(false);
                miniPlayer.SetActive(false);
            }
        }
    }
}
