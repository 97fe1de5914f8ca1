/*
 * Builds and rebuilds the buildable floor as a 10 by 10 grid of purchasable cells, each drawn as
 * 10 by 10 tiles made of sprite and collider child objects. The purchase grid is the shared state:
 * Load or ResetFloorToNewGame fills it, AttemptPurchase changes it, and SaveToString writes it out
 * as rows of '0' and '1'; every change ends in RegenerateAll. RegenerateAll destroys all children,
 * recomputes the expansion price, then draws purchased cells as walled rooms whose walls open
 * toward purchased neighbours. Unpurchased cells next to them are drawn as blueprints carrying an
 * expand button. Start must run first, since it loads the sprites, tile size and button prefab the
 * drawing uses.
 */
using System;
using UnityEngine;
using UnityEngine.U2D;
using NGettext;
using UnityEngine.SceneManagement;

public class FloorGenerator : MonoBehaviour
{
    /// <summary>
    /// Side length of the purchase grid in cells, so there are 100 cells in all and
    /// IsFullFloorPurchased needs every one.
    /// </summary>
    public const int MAX_FLOORCELL_DIAMETER = 10;
    /// <summary>
    /// Side length of one cell in tiles; cell (cx, cy) covers tile columns cx*10 to cx*10+9 and
    /// rows cy*10 to cy*10+9, and tile (i, j) sits at world position (i*tileSize, j*tileSize).
    /// </summary>
    public const int TILES_IN_FLOOR_DIAMETER = 10;

    /// <summary>
    /// Floor variants picked by ChooseRandomFloor, which can return index 0 and indices 2 through
    /// 7, so at least eight entries are needed; the first entry also sets tileSize in Start.
    /// </summary>
    public Sprite[] floorSprite;
    /// <summary>
    /// Rim sprites for a purchased cell, indexed in the same row-major 3x3 order as
    /// blueprintDirection: 1, 7, 3 and 5 for the north, south, west and east rims, and 0, 2, 6 and
    /// 8 for the corners.
    /// </summary>
    public Sprite[] floorEdgeSprite;

    /// <summary>
    /// Indexed [direction, variant], where the variant column from ChooseRandomWall is basic, wall,
    /// window or door in that order.
    /// </summary>
    Sprite[,] wallSprite;

    int[] weightedChance;

    /// <summary>
    /// Values 0 to 3 select the row of wallSprite and match the row order built in Start.
    /// </summary>
    private enum direction
    {
        NORTH,
        EAST,
        SOUTH,
        WEST
    }

    /// <summary>
    /// Values 0 to 8 run row by row over a 3x3 layout and index blueprintSprite directly.
    /// </summary>
    private enum blueprintDirection
    {
        NW,
        N,
        NE,
        W,
        C,
        E,
        SW,
        S,
        SE
    }

    /// <summary>
    /// [x, y] is true for a bought cell; y grows northward, since the north neighbour of (x, y) is
    /// checked as (x, y + 1). It stays null until Load or ResetFloorToNewGame creates it.
    /// </summary>
    bool[,] purchasedFloors;

    /// <summary>
    /// World width of one tile, read from the first floor sprite's bounds.
    /// </summary>
    float tileSize;
    /// <summary>
    /// Offset applied to walls, outer corners and corner floor tiles toward the room; Start sets it
    /// to 0, so every +/- onePixelSize in the drawing code adds nothing.
    /// </summary>
    float onePixelSize;

    /// <summary>
    /// Loaded from Resources in Start and cloned once per blueprint cell.
    /// </summary>
    GameObject expandButtonPrefab;

    /// <summary>
    /// Price of the next cell, refreshed by CalculateExpandCost on every regeneration and read by
    /// both AttemptPurchase and the blueprint buttons.
    /// </summary>
    int expandCost;

    /// <summary>
    /// Outer corner wall sprites placed diagonally outside a cell when both adjoining sides are
    /// walled.
    /// </summary>
    Sprite cornerNW, cornerNE, cornerSW, cornerSE;
    /// <summary>
    /// Used at the ends of a north or south wall row where the diagonal cell is purchased, so the
    /// wall bends back into that room; the name is mirrored from the end it sits on (the west end
    /// of a north wall gets backbendNE).
    /// </summary>
    Sprite backbendNW, backbendNE, backbendSW, backbendSE;

    /// <summary>
    /// Public, but Start replaces its contents with the nine named blueprint sprites.
    /// </summary>
    public Sprite[] blueprintSprite;

    /// <summary>
    /// Set at the end of Start, so it is null for anything reading it before this component has
    /// started.
    /// </summary>
    public static FloorGenerator instance;
    /// <summary>
    /// The pool that getSprite searches by name; each name looked up in Start must be present here,
    /// or that slot is left null.
    /// </summary>
    public Sprite[] allSprites;

    /// <summary>
    /// Caches sprites and the tile size; it must run before Load, ResetFloorToNewGame or
    /// AttemptPurchase draw anything, since those use tileSize, the wall and blueprint sprites and
    /// the button prefab.
    /// </summary>
    void Start()
    {
        // Every tile position is a tile index times this width, so all tiles are spaced by the
        // first floor sprite's width.
        tileSize = floorSprite[0].bounds.size.x;
        onePixelSize = 0;

        // Rows follow the direction enum (N, E, S, W) and columns follow ChooseRandomWall's
        // results (0 basic, 1 wall, 2 window, 3 door).
        wallSprite = new Sprite[4, 4] { { getSprite("basicN"), getSprite("wallN"), getSprite("windowN"), getSprite("doorN") },
                                        { getSprite("basicE"), getSprite("wallE"), getSprite("windowE"), getSprite("doorE") },
                                        { getSprite("basicS"), getSprite("wallS"), getSprite("windowS"), getSprite("doorS") },
                                        { getSprite("basicW"), getSprite("wallW"), getSprite("windowW"), getSprite("doorW") } };

        cornerNW = getSprite("cornerNW");
        cornerNE = getSprite("cornerNE");
        cornerSW = getSprite("cornerSW");
        cornerSE = getSprite("cornerSE");

        backbendNW = getSprite("backbendNW");
        backbendNE = getSprite("backbendNE");
        backbendSW = getSprite("backbendSW");
        backbendSE = getSprite("backbendSE");


        // Order must match blueprintDirection, because GenerateBlueprintArea indexes this array by
        // casting that enum.
        blueprintSprite = new Sprite[9] { getSprite("blueNW"), getSprite("blueN"), getSprite("blueNE"),
                                          getSprite("blueW"),  getSprite("blueC"), getSprite("blueE"),
                                          getSprite("blueSW"), getSprite("blueS"), getSprite("blueSE")};

        expandButtonPrefab = Resources.Load<GameObject>("ui/expandButton");

        instance = this;
    }

    /// <summary>
    /// Rebuilds the purchase grid from text in the SaveToString layout and redraws the floor.
    /// </summary>
    public void Load(string floorEncoded)
    {
        // Blank save state
        if (floorEncoded == string.Empty)
        {
            ResetFloorToNewGame();
            return;
        }

        // A fresh grid, so no cell survives from a previous game; the loop below sets each cell
        // false explicitly.
        purchasedFloors = new bool[MAX_FLOORCELL_DIAMETER, MAX_FLOORCELL_DIAMETER];

        for (int x = 0; x < purchasedFloors.GetLength(0); x++)
        {
            for (int y = 0; y < purchasedFloors.GetLength(1); y++)
            {
                purchasedFloors[x, y] = false;
            }
        }


        // Column and row of the character being read; the text holds one grid row per line, so the
        // column is x and the line number is y.
        int xChar = 0;
        int yChar = 0;
        foreach (char ch in floorEncoded)
        {
            // A newline ends a row: the next character starts column 0 of the next y.
            if (ch == '\n')
            {
                yChar = yChar + 1;
                xChar = 0;

                continue;
            }

            // Only '1' marks a cell; '0' or any other non-newline character just advances the
            // column. Positions beyond the 10x10 grid, such as an eleventh column or line, are
            // dropped by IsFloorcellValid. For example "00\n01\n" buys only cell (1, 1).
            if (ch == '1')
            {
                if (IsFloorcellValid(xChar, yChar))
                {
                    purchasedFloors[xChar, yChar] = true;
                }
            }

            xChar++;
        }

        // A text with no '1' leaves nothing purchased, so RegenerateAll then draws no rooms and no
        // blueprints.
        RegenerateAll();
    }

    /// <summary>
    /// Writes the grid as 10 lines of 10 characters, with y in the outer loop and x in the inner
    /// loop, the layout Load reads back: the character at column x of line y is cell (x, y).
    /// </summary>
    public String SaveToString()
    {
        // No grid yet gives an empty string, which Load treats as a new game.
        if (purchasedFloors == null)
        {
            return string.Empty;
        }
        string result = string.Empty;

        for (int y = 0; y < purchasedFloors.GetLength(1); y++)
        {
            for (int x = 0; x < purchasedFloors.GetLength(0); x++)
            {
                if (purchasedFloors[x, y])
                {
                    result += "1";
                }
                else
                {
                    result += "0";
                }
            }

            // Every row, including the last, ends with a newline.
            result += "\n";
        }

        return result;
    }

    /// <summary>
    /// Starts a game with two purchased cells side by side and points the main camera at them.
    /// </summary>
    public void ResetFloorToNewGame()
    {
        purchasedFloors = new bool[MAX_FLOORCELL_DIAMETER, MAX_FLOORCELL_DIAMETER];
        // Middle of the 10-cell grid; cells (5, 5) and (6, 5) become the starting pair.
        int startLocation = 5;

        for (int x = 0; x < purchasedFloors.GetLength(0); x++)
        {
            for (int y = 0; y < purchasedFloors.GetLength(1); y++)
            {
                purchasedFloors[x, y] = false;
            }
        }


        purchasedFloors[startLocation, startLocation] = true;
        purchasedFloors[startLocation + 1, startLocation] = true;
        RegenerateAll();

        // Takes the first active Camera found in the scene.
        Camera mainCam = FindObjectOfType<Camera>();

        Vector3 camPosition = mainCam.transform.position;
        // Vertical centre of cell row 5: 5*10 + 5 = 55 tiles up, which is 17.6 with a tileSize of
        // 0.32.
        camPosition.y = startLocation * TILES_IN_FLOOR_DIAMETER * tileSize + TILES_IN_FLOOR_DIAMETER * tileSize * 0.5f;
        // Column 60 is the first tile column of cell 6, the seam between the two starting cells;
        // with a tileSize of 0.32 that is 19.2. The camera's z is kept.
        camPosition.x = (startLocation + 1) * TILES_IN_FLOOR_DIAMETER * tileSize;
        mainCam.transform.position = camPosition;
        // Fixed zoom for a new game, overwriting whatever size the camera had.
        mainCam.orthographicSize = 1f;
    }

    /// <summary>
    /// Tears down and rebuilds every child object from purchasedFloors; a change to the grid only
    /// becomes visible through here.
    /// </summary>
    private void RegenerateAll()
    {
        // Fires on every regeneration while all 100 cells are bought, including right after
        // loading a full save.
        if (IsFullFloorPurchased())
        {
            AchievementManager.TriggerAchievement(AchievementManager.Achievement.ACH_MANIFEST_DESTINY);
        }

        // Old children are destroyed, not reused; Unity's Destroy takes effect at the end of the
        // frame, so old and new tiles coexist until then.
        ClearFloor();
        // Must come before the loop, because each blueprint's button copies expandCost when it is
        // created.
        CalculateExpandCost();

        for (int x = 0; x < purchasedFloors.GetLength(0); x++)
        {
            for (int y = 0; y < purchasedFloors.GetLength(1); y++)
            {
                if (purchasedFloors[x, y])
                {
                    GenerateFilledArea(x, y);
                }
                else
                {
                    // Only edge-adjacent neighbours count, so an unpurchased cell that touches the
                    // floor only diagonally gets no blueprint or expand button. Out-of-grid
                    // neighbours read as unpurchased, so cells on the grid border need no special
                    // case.
                    if (IsFloorcellPurchased(x - 1, y) || IsFloorcellPurchased(x + 1, y) || IsFloorcellPurchased(x, y - 1) || IsFloorcellPurchased(x, y + 1))
                    {
                        GenerateBlueprintArea(x, y);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes every child of this object, including tiles, colliders and expand buttons.
    /// </summary>
    private void ClearFloor()
    {
        // Indexing forward works because Destroy is deferred, so childCount and child order do not
        // change during the loop.
        for (int j = 0; j < gameObject.transform.childCount; j++)
        {
            Destroy(gameObject.transform.GetChild(j).gameObject);
        }
    }

    /// <summary>
    /// Draws one purchased cell. It lays an 8x8 random-floor interior. Each side then gets either a
    /// wall row just outside the cell with a rim strip inside it, or plain floor where the
    /// neighbour on that side is purchased, so the two rooms join. The four corner tiles come last.
    /// </summary>
    private void GenerateFilledArea(int floorX, int floorY)
    {
        // First tile column and row of this cell; cell (6, 5) starts at tile (60, 50).
        int tileStartX = TILES_IN_FLOOR_DIAMETER * floorX;
        int tileStartY = TILES_IN_FLOOR_DIAMETER * floorY;

        // Create floor tiles
        for (int i = tileStartX + 1; i < tileStartX + TILES_IN_FLOOR_DIAMETER - 1; i++)
        {
            for (int j = tileStartY + 1; j < tileStartY + TILES_IN_FLOOR_DIAMETER - 1; j++)
            {
                GameObject floorGo = new GameObject("Floor Tile");
                SpriteRenderer floorSr = floorGo.AddComponent<SpriteRenderer>();
                floorSr.sprite = floorSprite[ChooseRandomFloor()];
                // The next line sets the world position, so the tile lands at (i*tileSize,
                // j*tileSize) whatever this object's own transform is.
                floorGo.transform.SetParent(transform, false);
                floorGo.transform.position = new Vector2(i * tileSize, j * tileSize);
                floorSr.sortingLayerName = "Background";
            }
        }

        // Trigger Area

        GameObject triggerAreaGo = new GameObject("Floor Tile");
        triggerAreaGo.transform.SetParent(transform, false);
        // Centre of the cell: tile offset 4.5 lies halfway between the first (0) and last (9) tile
        // centres, e.g. tile (64.5, 54.5) for cell (6, 5).
        triggerAreaGo.transform.position = new Vector2((tileStartX + TILES_IN_FLOOR_DIAMETER * 0.5f - 0.5f) * tileSize, (tileStartY + TILES_IN_FLOOR_DIAMETER * 0.5f - 0.5f) * tileSize);
        BoxCollider2D triggerArea = triggerAreaGo.AddComponent<BoxCollider2D>();
        triggerArea.isTrigger = true;
        // 10 tiles (shrunk by 20% for spawning reasons) and a single tile is (0.32, 0.32)
        triggerArea.size = new Vector2(TILES_IN_FLOOR_DIAMETER * 0.32f * 0.8f, TILES_IN_FLOOR_DIAMETER * 0.32f * 0.8f);

        // Create walls

        // North
        if (!IsFloorcellPurchased(floorX, floorY + 1))
        {
            // The wall row sits one row above the cell, on the first tile row of the cell to the
            // north. That cell is unpurchased here, and when it also gets a blueprint, its south
            // blueprint row shares this tile row, so the sorting layers decide which shows.
            int northEdge = tileStartY + TILES_IN_FLOOR_DIAMETER;
            // Runs the full 10 tiles with both ends included, unlike the rim strip below, which
            // skips the two ends left for the corner tiles.
            for (int x = tileStartX; x < tileStartX + TILES_IN_FLOOR_DIAMETER; x++)
            {
                GameObject northGo = new GameObject("Wall Tile");
                SpriteRenderer northSr = northGo.AddComponent<SpriteRenderer>();
                northSr.sprite = wallSprite[(int)direction.NORTH, ChooseRandomWall()];
                northGo.transform.SetParent(transform, false);
                northGo.transform.position = new Vector2(x * tileSize, northEdge * tileSize - onePixelSize);
                northSr.sortingLayerName = "BackgroundWall";

                // Adjust for backbends
                if (x == tileStartX && IsFloorcellPurchased(floorX - 1, floorY + 1))
                {
                    northSr.sprite = backbendNE;
                }

                if (x == tileStartX + TILES_IN_FLOOR_DIAMETER - 1 && IsFloorcellPurchased(floorX + 1, floorY + 1))
                {
                    northSr.sprite = backbendNW;
                }

                // Replace Edge With Actual Floor
                if ((x != tileStartX) && (x != tileStartX + TILES_IN_FLOOR_DIAMETER - 1))
                {
                    GameObject upperfloorGo = new GameObject("Floor Tile");
                    SpriteRenderer upperfloorSr = upperfloorGo.AddComponent<SpriteRenderer>();
                    upperfloorSr.sprite = floorEdgeSprite[1];
                    upperfloorGo.transform.SetParent(transform, false);
                    upperfloorGo.transform.position = new Vector2(x * tileSize, (northEdge - 1) * tileSize);
                    upperfloorSr.sortingLayerName = "Background";
                }
            }


            // One big wall collision?
            GameObject northCol = new GameObject("Wall Tile");
            northCol.transform.SetParent(transform, false);
            // One solid collider spans all 10 tiles of the wall row, centred at column offset 4.5;
            // its 3.2 by 0.32 size uses the 0.32 tile width rather than tileSize.
            northCol.transform.position = new Vector2((tileStartX + TILES_IN_FLOOR_DIAMETER * 0.5f - 0.5f) * tileSize, (tileStartY + TILES_IN_FLOOR_DIAMETER) * tileSize);
            BoxCollider2D northBox = northCol.AddComponent<BoxCollider2D>();
            northBox.size = new Vector2(TILES_IN_FLOOR_DIAMETER * 0.32f, 0.32f);

        }
        else // Just a regular floor tile
        {
            // The north neighbour is purchased, so no wall is drawn and the inner row gets
            // ordinary floor, joining this room with the next one.
            int northEdge = tileStartY + TILES_IN_FLOOR_DIAMETER;
            for (int i = tileStartX + 1; i < tileStartX + TILES_IN_FLOOR_DIAMETER - 1; i++)
            {
                GameObject floorGo = new GameObject("Floor Tile");
                SpriteRenderer floorSr = floorGo.AddComponent<SpriteRenderer>();
                floorSr.sprite = floorSprite[ChooseRandomFloor()];
                floorGo.transform.SetParent(transform, false);
                floorGo.transform.position = new Vector2(i * tileSize, (northEdge - 1) * tileSize);
                floorSr.sortingLayerName = "Background";
            }
        }

        // Built on either branch: a trigger strip over the top inner row, 80% of the cell wide
        // like the central trigger.
        GameObject northFloorTrigger = new GameObject("Floor Tile");
        northFloorTrigger.transform.SetParent(transform, false);
        northFloorTrigger.transform.position = new Vector2((tileStartX + TILES_IN_FLOOR_DIAMETER * 0.5f - 0.5f) * tileSize, (tileStartY + TILES_IN_FLOOR_DIAMETER - 1) * tileSize);
        BoxCollider2D northFloorBoxTrigger = northFloorTrigger.AddComponent<BoxCollider2D>();
        northFloorBoxTrigger.isTrigger = true;
        northFloorBoxTrigger.size = new Vector2(TILES_IN_FLOOR_DIAMETER * 0.32f * 0.8f, 0.32f);


        // South
        if (!IsFloorcellPurchased(floorX, floorY - 1))
        {
            // The south wall row lies one row below the cell, in the top row of the cell to the
            // south.
            int southEdge = tileStartY - 1;
            for (int x = tileStartX; x < tileStartX + TILES_IN_FLOOR_DIAMETER; x++)
            {
                GameObject southGo = new GameObject("Wall Tile");
                SpriteRenderer southSr = southGo.AddComponent<SpriteRenderer>();
                southSr.sprite = wallSprite[(int)direction.SOUTH, ChooseRandomWall()];
                southGo.transform.SetParent(transform, false);
                southGo.transform.position = new Vector2(x * tileSize, southEdge * tileSize + onePixelSize);
                southSr.sortingLayerName = "BackgroundWall";

                // Adjust for backbends
                if (x == tileStartX && IsFloorcellPurchased(floorX - 1, floorY - 1))
                {
                    southSr.sprite = backbendSE;
                }

                if (x == tileStartX + TILES_IN_FLOOR_DIAMETER - 1 && IsFloorcellPurchased(floorX + 1, floorY - 1))
                {
                    southSr.sprite = backbendSW;
                }

                // Replace Edge With Actual Floor
                if ((x != tileStartX) && (x != tileStartX + TILES_IN_FLOOR_DIAMETER - 1))
                {
                    GameObject lowerfloorGo = new GameObject("Floor Tile");
                    SpriteRenderer lowerfloorSr = lowerfloorGo.AddComponent<SpriteRenderer>();
                    lowerfloorSr.sprite = floorEdgeSprite[7];
                    lowerfloorGo.transform.SetParent(transform, false);
                    lowerfloorGo.transform.position = new Vector2(x * tileSize, (southEdge + 1) * tileSize);
                    lowerfloorSr.sortingLayerName = "Background";
                }
            }

            // One big wall collision?
            GameObject southCol = new GameObject("Wall Tile");
            southCol.transform.SetParent(transform, false);
            southCol.transform.position = new Vector2((tileStartX + TILES_IN_FLOOR_DIAMETER * 0.5f - 0.5f) * tileSize, (tileStartY - 1) * tileSize);
            BoxCollider2D southBox = southCol.AddComponent<BoxCollider2D>();
            southBox.size = new Vector2(TILES_IN_FLOOR_DIAMETER * 0.32f, 0.32f);
        }
        else
        {
            int southEdge = tileStartY - 1;
            for (int i = tileStartX + 1; i < tileStartX + TILES_IN_FLOOR_DIAMETER - 1; i++)
            {
                GameObject floorGo = new GameObject("Floor Tile");
                SpriteRenderer floorSr = floorGo.AddComponent<SpriteRenderer>();
                floorSr.sprite = floorSprite[ChooseRandomFloor()];
                floorGo.transform.SetParent(transform, false);
                floorGo.transform.position = new Vector2(i * tileSize, (southEdge + 1) * tileSize);
                floorSr.sortingLayerName = "Background";
            }
        }

        // Trigger strip over the bottom inner row, built whether or not the south side is walled.
        GameObject southFloorTrigger = new GameObject("Floor Tile");
        southFloorTrigger.transform.SetParent(transform, false);
        southFloorTrigger.transform.position = new Vector2((tileStartX + TILES_IN_FLOOR_DIAMETER * 0.5f - 0.5f) * tileSize, tileStartY * tileSize);
        BoxCollider2D southFloorBoxTrigger = southFloorTrigger.AddComponent<BoxCollider2D>();
        southFloorBoxTrigger.isTrigger = true;
        southFloorBoxTrigger.size = new Vector2(TILES_IN_FLOOR_DIAMETER * 0.32f * 0.8f, 0.32f);


        // West
        if (!IsFloorcellPurchased(floorX - 1, floorY))
        {
            // The west wall column lies in the last column of the cell to the west.
            int westEdge = tileStartX - 1;
            for (int y = tileStartY; y < tileStartY + TILES_IN_FLOOR_DIAMETER; y++)
            {
                GameObject westGo = new GameObject("Wall Tile");
                SpriteRenderer westSr = westGo.AddComponent<SpriteRenderer>();
                westSr.sprite = wallSprite[(int)direction.WEST, ChooseRandomWall()];
                westGo.transform.SetParent(transform, false);
                westGo.transform.position = new Vector2(westEdge * tileSize + onePixelSize, y * tileSize);
                westSr.sortingLayerName = "BackgroundWall";

                // Adjust for backbends
                if (y == tileStartY && IsFloorcellPurchased(floorX - 1, floorY - 1))
                {
                    westSr.sprite = null;
                }

                if (y == tileStartY + TILES_IN_FLOOR_DIAMETER - 1 && IsFloorcellPurchased(floorX - 1, floorY + 1))
                {
                    westSr.sprite = null;
                }

                // Replace Edge With Actual Floor
                if ((y != tileStartY) && (y != tileStartY + TILES_IN_FLOOR_DIAMETER - 1))
                {
                    GameObject leftfloorGo = new GameObject("Floor Tile");
                    SpriteRenderer leftfloorSr = leftfloorGo.AddComponent<SpriteRenderer>();
                    leftfloorSr.sprite = floorEdgeSprite[3];
                    leftfloorGo.transform.SetParent(transform, false);
                    leftfloorGo.transform.position = new Vector2((westEdge + 1) * tileSize, y * tileSize);
                    leftfloorSr.sortingLayerName = "Background";
                }
            }

            // One big wall collision?
            GameObject westCol = new GameObject("Wall Tile");
            westCol.transform.SetParent(transform, false);
            // Solid collider spanning the 10 tiles of the wall column, 0.32 wide.
            westCol.transform.position = new Vector2((tileStartX - 1) * tileSize, (tileStartY + TILES_IN_FLOOR_DIAMETER * 0.5f - 0.5f) * tileSize);
            BoxCollider2D westBox = westCol.AddComponent<BoxCollider2D>();
            westBox.size = new Vector2(0.32f, TILES_IN_FLOOR_DIAMETER * 0.32f);
        }
        else
        {
            int westEdge = tileStartX - 1;
            for (int i = tileStartY + 1; i < tileStartY + TILES_IN_FLOOR_DIAMETER - 1; i++)
            {
                GameObject floorGo = new GameObject("Floor Tile");
                SpriteRenderer floorSr = floorGo.AddComponent<SpriteRenderer>();
                floorSr.sprite = floorSprite[ChooseRandomFloor()];
                floorGo.transform.SetParent(transform, false);
                floorGo.transform.position = new Vector2((westEdge + 1) * tileSize, i * tileSize);
                floorSr.sortingLayerName = "Background";
            }
        }

        // Trigger strip over the cell's first column, 80% of the cell tall.
        GameObject westFloorTrigger = new GameObject("Floor Tile");
        westFloorTrigger.transform.SetParent(transform, false);
        westFloorTrigger.transform.position = new Vector2((tileStartX) * tileSize, (tileStartY + TILES_IN_FLOOR_DIAMETER * 0.5f - 0.5f) * tileSize);
        BoxCollider2D westFloorBoxTrigger = westFloorTrigger.AddComponent<BoxCollider2D>();
        westFloorBoxTrigger.isTrigger = true;
        westFloorBoxTrigger.size = new Vector2(0.32f, TILES_IN_FLOOR_DIAMETER * 0.32f * 0.8f);


        // East
        if (!IsFloorcellPurchased(floorX + 1, floorY))
        {
            // The east wall column lies in the first column of the cell to the east (tileStartX +
            // 10).
            int eastEdge = tileStartX + TILES_IN_FLOOR_DIAMETER;
            for (int y = tileStartY; y < tileStartY + TILES_IN_FLOOR_DIAMETER; y++)
            {
                GameObject eastGo = new GameObject("Wall Tile");
                SpriteRenderer eastSr = eastGo.AddComponent<SpriteRenderer>();
                eastSr.sprite = wallSprite[(int)direction.EAST, ChooseRandomWall()];
                eastGo.transform.SetParent(transform, false);
                eastGo.transform.position = new Vector2(eastEdge * tileSize - onePixelSize, y * tileSize);
                eastSr.sortingLayerName = "BackgroundWall";

                // Adjust for backbends
                if (y == tileStartY && IsFloorcellPurchased(floorX + 1, floorY - 1))
                {
                    eastSr.sprite = null;
                }

                if (y == tileStartY + TILES_IN_FLOOR_DIAMETER - 1 && IsFloorcellPurchased(floorX + 1, floorY + 1))
                {
                    eastSr.sprite = null;
                }

                // Replace Edge With Actual Floor
                if ((y != tileStartY) && (y != tileStartY + TILES_IN_FLOOR_DIAMETER - 1))
                {
                    GameObject rightfloorGo = new GameObject("Floor Tile");
                    SpriteRenderer rightfloorSr = rightfloorGo.AddComponent<SpriteRenderer>();
                    rightfloorSr.sprite = floorEdgeSprite[5];
                    rightfloorGo.transform.SetParent(transform, false);
                    rightfloorGo.transform.position = new Vector2((eastEdge - 1) * tileSize, y * tileSize);
                    rightfloorSr.sortingLayerName = "Background";
                }
            }

            // One big wall collision?
            GameObject eastCol = new GameObject("Wall Tile");
            eastCol.transform.SetParent(transform, false);
            eastCol.transform.position = new Vector2((tileStartX + TILES_IN_FLOOR_DIAMETER) * tileSize, (tileStartY + TILES_IN_FLOOR_DIAMETER * 0.5f - 0.5f) * tileSize);
            BoxCollider2D eastBox = eastCol.AddComponent<BoxCollider2D>();
            eastBox.size = new Vector2(0.32f, TILES_IN_FLOOR_DIAMETER * 0.32f);

        }
        else
        {
            int eastEdge = tileStartX + TILES_IN_FLOOR_DIAMETER;
            for (int i = tileStartY + 1; i < tileStartY + TILES_IN_FLOOR_DIAMETER - 1; i++)
            {
                GameObject floorGo = new GameObject("Floor Tile");
                SpriteRenderer floorSr = floorGo.AddComponent<SpriteRenderer>();
                floorSr.sprite = floorSprite[ChooseRandomFloor()];
                floorGo.transform.SetParent(transform, false);
                floorGo.transform.position = new Vector2((eastEdge - 1) * tileSize, i * tileSize);
                floorSr.sortingLayerName = "Background";
            }
        }

        // Trigger strip over the cell's last inner column.
        GameObject eastFloorTrigger = new GameObject("Floor Tile");
        eastFloorTrigger.transform.SetParent(transform, false);
        eastFloorTrigger.transform.position = new Vector2((tileStartX + TILES_IN_FLOOR_DIAMETER - 1) * tileSize, (tileStartY + TILES_IN_FLOOR_DIAMETER * 0.5f - 0.5f) * tileSize);
        BoxCollider2D eastFloorBoxTrigger = eastFloorTrigger.AddComponent<BoxCollider2D>();
        eastFloorBoxTrigger.isTrigger = true;
        eastFloorBoxTrigger.size = new Vector2(0.32f, TILES_IN_FLOOR_DIAMETER * 0.32f * 0.8f);


        // All the corner pieces.
        if (!IsFloorcellPurchased(floorX, floorY + 1) && !IsFloorcellPurchased(floorX - 1, floorY))
        {
            GameObject corner1Go = new GameObject("Wall Tile");
            SpriteRenderer corner1Sr = corner1Go.AddComponent<SpriteRenderer>();
            corner1Sr.sprite = cornerNW;
            corner1Go.transform.SetParent(transform, false);
            corner1Go.transform.position = new Vector2((floorX * TILES_IN_FLOOR_DIAMETER - 1) * tileSize + onePixelSize, (floorY + 1) * TILES_IN_FLOOR_DIAMETER * tileSize - onePixelSize);
            corner1Sr.sortingLayerName = "BackgroundWall";

            BoxCollider2D wallBox = corner1Go.AddComponent<BoxCollider2D>();
        }

        // The inner corner tile (tileStartX, tileStartY + 9) is always created. Its sprite is the
        // NW rim corner (0) when both sides are walled, the north rim (1) when only north is, the
        // west rim (3) when only west is, and random floor when both are open.
        GameObject upperfloor1Go = new GameObject("Floor Tile");
        SpriteRenderer upperfloor1Sr = upperfloor1Go.AddComponent<SpriteRenderer>();
        if (!IsFloorcellPurchased(floorX, floorY + 1) && !IsFloorcellPurchased(floorX - 1, floorY))
        {
            upperfloor1Sr.sprite = floorEdgeSprite[0];
        }
        else if (!IsFloorcellPurchased(floorX, floorY + 1))
        {
            upperfloor1Sr.sprite = floorEdgeSprite[1];
        }
        else if (!IsFloorcellPurchased(floorX - 1, floorY))
        {
            upperfloor1Sr.sprite = floorEdgeSprite[3];
        }
        else
        {
            upperfloor1Sr.sprite = floorSprite[ChooseRandomFloor()];
        }
        upperfloor1Go.transform.SetParent(transform, false);
        // Works out to tile (tileStartX, tileStartY + 9): the formula's minus one is undone by
        // adding one tileSize.
        upperfloor1Go.transform.position = new Vector2((floorX * TILES_IN_FLOOR_DIAMETER - 1) * tileSize + onePixelSize + tileSize, (floorY + 1) * TILES_IN_FLOOR_DIAMETER * tileSize - onePixelSize - tileSize);
        upperfloor1Sr.sortingLayerName = "Background";
        // Unlike the rim strips, each corner floor tile also carries a trigger collider.
        BoxCollider2D floorBox1 = upperfloor1Go.AddComponent<BoxCollider2D>();
        floorBox1.isTrigger = true;



        // North-east outer corner at tile (tileStartX + 10, tileStartY + 10), only when the north
        // and east sides are both walled.
        if (!IsFloorcellPurchased(floorX, floorY + 1) && !IsFloorcellPurchased(floorX + 1, floorY))
        {
            GameObject corner2Go = new GameObject("Wall Tile");
            SpriteRenderer corner2Sr = corner2Go.AddComponent<SpriteRenderer>();
            corner2Sr.sprite = cornerNE;
            corner2Go.transform.SetParent(transform, false);
            corner2Go.transform.position = new Vector2(((floorX + 1) * TILES_IN_FLOOR_DIAMETER - 1) * tileSize + tileSize - onePixelSize, (floorY + 1) * TILES_IN_FLOOR_DIAMETER * tileSize - onePixelSize);
            corner2Sr.sortingLayerName = "BackgroundWall";

            BoxCollider2D wallBox = corner2Go.AddComponent<BoxCollider2D>();
        }

        // Inner tile (tileStartX + 9, tileStartY + 9) gets rim corner 2, north rim 1, east rim 5,
        // or random floor, by the same rule as the north-west corner.
        GameObject upperfloor2Go = new GameObject("Floor Tile");
        SpriteRenderer upperfloor2Sr = upperfloor2Go.AddComponent<SpriteRenderer>();
        if (!IsFloorcellPurchased(floorX, floorY + 1) && !IsFloorcellPurchased(floorX + 1, floorY))
        {
            upperfloor2Sr.sprite = floorEdgeSprite[2];
        }
        else if (!IsFloorcellPurchased(floorX, floorY + 1))
        {
            upperfloor2Sr.sprite = floorEdgeSprite[1];
        }
        else if (!IsFloorcellPurchased(floorX + 1, floorY))
        {
            upperfloor2Sr.sprite = floorEdgeSprite[5];
        }
        else
        {
            upperfloor2Sr.sprite = floorSprite[ChooseRandomFloor()];
        }
        upperfloor2Go.transform.SetParent(transform, false);
        upperfloor2Go.transform.position = new Vector2(((floorX + 1) * TILES_IN_FLOOR_DIAMETER - 1) * tileSize + onePixelSize, (floorY + 1) * TILES_IN_FLOOR_DIAMETER * tileSize - onePixelSize - tileSize);
        upperfloor2Sr.sortingLayerName = "Background";
        BoxCollider2D floorBox2 = upperfloor2Go.AddComponent<BoxCollider2D>();
        floorBox2.isTrigger = true;



        // South-west outer corner at tile (tileStartX - 1, tileStartY - 1).
        if (!IsFloorcellPurchased(floorX, floorY - 1) && !IsFloorcellPurchased(floorX - 1, floorY))
        {
            GameObject corner3Go = new GameObject("Wall Tile");
            SpriteRenderer corner3Sr = corner3Go.AddComponent<SpriteRenderer>();
            corner3Sr.sprite = cornerSW;
            corner3Go.transform.SetParent(transform, false);
            corner3Go.transform.position = new Vector2((floorX * TILES_IN_FLOOR_DIAMETER - 1) * tileSize + onePixelSize, floorY * TILES_IN_FLOOR_DIAMETER * tileSize - tileSize + onePixelSize);
            corner3Sr.sortingLayerName = "BackgroundWall";

            BoxCollider2D wallBox = corner3Go.AddComponent<BoxCollider2D>();
        }

        // Inner tile (tileStartX, tileStartY) gets rim corner 6, south rim 7, west rim 3, or
        // random floor.
        GameObject lowerfloor1Go = new GameObject("Floor Tile");
        SpriteRenderer lowerfloor1Sr = lowerfloor1Go.AddComponent<SpriteRenderer>();
        if (!IsFloorcellPurchased(floorX, floorY - 1) && !IsFloorcellPurchased(floorX - 1, floorY))
        {
            lowerfloor1Sr.sprite = floorEdgeSprite[6];
        }
        else if (!IsFloorcellPurchased(floorX, floorY - 1))
        {
            lowerfloor1Sr.sprite = floorEdgeSprite[7];
        }
        else if (!IsFloorcellPurchased(floorX - 1, floorY))
        {
            lowerfloor1Sr.sprite = floorEdgeSprite[3];
        }
        else
        {
            lowerfloor1Sr.sprite = floorSprite[ChooseRandomFloor()];
        }
        lowerfloor1Go.transform.SetParent(transform, false);
        lowerfloor1Go.transform.position = new Vector2((floorX * TILES_IN_FLOOR_DIAMETER - 1) * tileSize + onePixelSize + tileSize, floorY * TILES_IN_FLOOR_DIAMETER * tileSize - onePixelSize);
        lowerfloor1Sr.sortingLayerName = "Background";
        BoxCollider2D floorBox3 = lowerfloor1Go.AddComponent<BoxCollider2D>();
        floorBox3.isTrigger = true;




        // South-east outer corner at tile (tileStartX + 10, tileStartY - 1).
        if (!IsFloorcellPurchased(floorX, floorY - 1) && !IsFloorcellPurchased(floorX + 1, floorY))
        {
            GameObject corner4Go = new GameObject("Wall Tile");
            SpriteRenderer corner4Sr = corner4Go.AddComponent<SpriteRenderer>();
            corner4Sr.sprite = cornerSE;
            corner4Go.transform.SetParent(transform, false);
            corner4Go.transform.position = new Vector2(((floorX + 1) * TILES_IN_FLOOR_DIAMETER - 1) * tileSize + tileSize - onePixelSize, floorY * TILES_IN_FLOOR_DIAMETER * tileSize - tileSize + onePixelSize);
            corner4Sr.sortingLayerName = "BackgroundWall";

            BoxCollider2D wallBox = corner4Go.AddComponent<BoxCollider2D>();
        }

        // Inner tile (tileStartX + 9, tileStartY) gets rim corner 8, south rim 7, east rim 5, or
        // random floor.
        GameObject lowerfloor2Go = new GameObject("Floor Tile");
        SpriteRenderer lowerfloor2Sr = lowerfloor2Go.AddComponent<SpriteRenderer>();
        if (!IsFloorcellPurchased(floorX, floorY - 1) && !IsFloorcellPurchased(floorX + 1, floorY))
        {
            lowerfloor2Sr.sprite = floorEdgeSprite[8];
        }
        else if (!IsFloorcellPurchased(floorX, floorY - 1))
        {
            lowerfloor2Sr.sprite = floorEdgeSprite[7];
        }
        else if (!IsFloorcellPurchased(floorX + 1, floorY))
        {
            lowerfloor2Sr.sprite = floorEdgeSprite[5];
        }
        else
        {
            lowerfloor2Sr.sprite = floorSprite[ChooseRandomFloor()];
        }
        lowerfloor2Go.transform.SetParent(transform, false);
        lowerfloor2Go.transform.position = new Vector2(((floorX + 1) * TILES_IN_FLOOR_DIAMETER - 1) * tileSize + onePixelSize, floorY * TILES_IN_FLOOR_DIAMETER * tileSize - onePixelSize);
        lowerfloor2Sr.sortingLayerName = "Background";
        BoxCollider2D floorBox4 = lowerfloor2Go.AddComponent<BoxCollider2D>();
        floorBox4.isTrigger = true;

    }

    /// <summary>
    /// Draws an unpurchased cell as a blueprint outline lying entirely inside its own 10x10 tiles,
    /// whereas room walls reach one tile outside, and places an expand button at its centre. It
    /// adds no colliders of its own.
    /// </summary>
    private void GenerateBlueprintArea(int floorX, int floorY)
    {
        int tileStartX = TILES_IN_FLOOR_DIAMETER * floorX;
        int tileStartY = TILES_IN_FLOOR_DIAMETER * floorY;

        // Create floor tiles
        for (int i = tileStartX + 1; i < tileStartX + TILES_IN_FLOOR_DIAMETER - 1; i++)
        {
            for (int j = tileStartY + 1; j < tileStartY + TILES_IN_FLOOR_DIAMETER - 1; j++)
            {
                GameObject floorGo = new GameObject("Floor Tile");
                SpriteRenderer floorSr = floorGo.AddComponent<SpriteRenderer>();
                // All 64 interior tiles use the same centre sprite; no random choice here.
                floorSr.sprite = blueprintSprite[(int)blueprintDirection.C];
                floorGo.transform.SetParent(transform, false);
                floorGo.transform.position = new Vector2(i * tileSize, j * tileSize);
                floorSr.sortingLayerName = "Blueprint";
            }
        }


        // X-Axis walls
        int northEdge = tileStartY + TILES_IN_FLOOR_DIAMETER - 1;
        // The north edge is the cell's own top row (tileStartY + 9), not the row above as for a
        // room wall; only columns 1 to 8 are drawn, leaving the ends to the corner pieces.
        for (int x = tileStartX + 1; x < tileStartX + TILES_IN_FLOOR_DIAMETER - 1; x++)
        {
            GameObject northGo = new GameObject("Wall Tile");
            SpriteRenderer northSr = northGo.AddComponent<SpriteRenderer>();
            northSr.sprite = blueprintSprite[(int)blueprintDirection.N];
            northGo.transform.SetParent(transform, false);
            northGo.transform.position = new Vector2(x * tileSize, northEdge * tileSize);
            northSr.sortingLayerName = "BlueprintWall";
        }

        // South edge on the cell's own bottom row, columns 1 to 8.
        int southEdge = tileStartY;
        for (int x = tileStartX + 1; x < tileStartX + TILES_IN_FLOOR_DIAMETER - 1; x++)
        {
            GameObject southGo = new GameObject("Wall Tile");
            SpriteRenderer southSr = southGo.AddComponent<SpriteRenderer>();
            southSr.sprite = blueprintSprite[(int)blueprintDirection.S];
            southGo.transform.SetParent(transform, false);
            southGo.transform.position = new Vector2(x * tileSize, southEdge * tileSize);
            southSr.sortingLayerName = "BlueprintWall";
        }

        // Y-Axis Walls

        int westEdge = tileStartX;
        // West edge on the cell's first column, rows 1 to 8.
        for (int y = tileStartY + 1; y < tileStartY + TILES_IN_FLOOR_DIAMETER - 1; y++)
        {
            GameObject westGo = new GameObject("Wall Tile");
            SpriteRenderer westSr = westGo.AddComponent<SpriteRenderer>();
            westSr.sprite = blueprintSprite[(int)blueprintDirection.W];
            westGo.transform.SetParent(transform, false);
            westGo.transform.position = new Vector2(westEdge * tileSize, y * tileSize);
            westSr.sortingLayerName = "BlueprintWall";
        }

        // East edge on the cell's last column, rows 1 to 8.
        int eastEdge = tileStartX + TILES_IN_FLOOR_DIAMETER - 1;
        for (int y = tileStartY + 1; y < tileStartY + TILES_IN_FLOOR_DIAMETER - 1; y++)
        {
            GameObject eastGo = new GameObject("Wall Tile");
            SpriteRenderer eastSr = eastGo.AddComponent<SpriteRenderer>();
            eastSr.sprite = blueprintSprite[(int)blueprintDirection.E];
            eastGo.transform.SetParent(transform, false);
            eastGo.transform.position = new Vector2(eastEdge * tileSize, y * tileSize);
            eastSr.sortingLayerName = "BlueprintWall";
        }




        // Corners

        GameObject cornerAGo = new GameObject("Wall Tile");
        SpriteRenderer cornerASr = cornerAGo.AddComponent<SpriteRenderer>();
        cornerASr.sprite = blueprintSprite[(int)blueprintDirection.NW];
        cornerAGo.transform.SetParent(transform, false);
        // Resolves to tile (tileStartX, tileStartY + 9), the cell's top-left tile.
        cornerAGo.transform.position = new Vector2((floorX * TILES_IN_FLOOR_DIAMETER - 1) * tileSize + tileSize, (floorY + 1) * TILES_IN_FLOOR_DIAMETER * tileSize - tileSize);
        cornerASr.sortingLayerName = "BlueprintWall";


        GameObject cornerBGo = new GameObject("Wall Tile");
        SpriteRenderer cornerBSr = cornerBGo.AddComponent<SpriteRenderer>();
        cornerBSr.sprite = blueprintSprite[(int)blueprintDirection.NE];
        cornerBGo.transform.SetParent(transform, false);
        // Resolves to tile (tileStartX + 9, tileStartY + 9).
        cornerBGo.transform.position = new Vector2(((floorX + 1) * TILES_IN_FLOOR_DIAMETER - 1) * tileSize, (floorY + 1) * TILES_IN_FLOOR_DIAMETER * tileSize - tileSize);
        cornerBSr.sortingLayerName = "BlueprintWall";



        GameObject cornerCGo = new GameObject("Wall Tile");
        SpriteRenderer cornerCSr = cornerCGo.AddComponent<SpriteRenderer>();
        cornerCSr.sprite = blueprintSprite[(int)blueprintDirection.SW];
        cornerCGo.transform.SetParent(transform, false);
        // Resolves to tile (tileStartX, tileStartY).
        cornerCGo.transform.position = new Vector2((floorX * TILES_IN_FLOOR_DIAMETER - 1) * tileSize + tileSize, floorY * TILES_IN_FLOOR_DIAMETER * tileSize);
        cornerCSr.sortingLayerName = "BlueprintWall";

        GameObject cornerDGo = new GameObject("Wall Tile");
        SpriteRenderer cornerDSr = cornerDGo.AddComponent<SpriteRenderer>();
        cornerDSr.sprite = blueprintSprite[(int)blueprintDirection.SE];
        cornerDGo.transform.SetParent(transform, false);
        // Resolves to tile (tileStartX + 9, tileStartY).
        cornerDGo.transform.position = new Vector2(((floorX + 1) * TILES_IN_FLOOR_DIAMETER - 1) * tileSize, floorY * TILES_IN_FLOOR_DIAMETER * tileSize);
        cornerDSr.sortingLayerName = "BlueprintWall";

        // Half-tile shift, so tile offset 5 becomes 4.5, the cell centre; cell (3, 2) puts the
        // button at tile (34.5, 24.5).
        float offsetX = tileSize * -0.5f;
        float offsetY = tileSize * -0.5f;

        GameObject buttonInstance = (GameObject)Instantiate(expandButtonPrefab, UnityEngine.Vector3.zero, Quaternion.identity);
        // The z of 1 holds because the position is set in world space after parenting.
        UnityEngine.Vector3 expandButtonPosition = new Vector3((floorX * TILES_IN_FLOOR_DIAMETER + 5) * tileSize + offsetX, (floorY * TILES_IN_FLOOR_DIAMETER + 5) * tileSize + offsetY, 1);
        buttonInstance.transform.SetParent(transform, false);
        buttonInstance.transform.position = expandButtonPosition;
        // The price text is attached at runtime and given the cost CalculateExpandCost computed
        // earlier in this regeneration; RequestTranslate runs after expandCost is set.
        FactoryExpandButtonText buttonText = buttonInstance.AddComponent<FactoryExpandButtonText>();
        buttonText.expandCost = expandCost;
        buttonText.RequestTranslate();

        // The FactoryExpandButton inside the prefab's hierarchy is given this cell's grid
        // coordinates.
        FactoryExpandButton button = buttonInstance.transform.GetComponentInChildren<FactoryExpandButton>();
        button.x = floorX;
        button.y = floorY;

    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Out-of-grid coordinates and a missing grid read as unpurchased, which lets the drawing code
    /// probe neighbours of border cells without its own bounds checks.
    /// </summary>
    bool IsFloorcellPurchased(int x, int y)
    {
        if (!IsFloorcellValid(x, y))
        {
            return false;
        }

        return purchasedFloors[x, y];
    }

    /// <summary>
    /// True only when every one of the 100 cells is bought; it stops at the first unbought cell.
    /// </summary>
    private bool IsFullFloorPurchased()
    {
        for (int x = 0; x < purchasedFloors.GetLength(0); x++)
        {
            for (int y = 0; y < purchasedFloors.GetLength(1); y++)
            {
                if (purchasedFloors[x, y] == false)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Random.Range with ints excludes the upper bound, so Range(0, 11) gives 0 to 10 and the first
    /// test passes 10 times in 11. The result is index 0 with chance 10/11 * 7/10 = 7/11 (about
    /// 64%), index 7 with 3/11 (about 27%), and each of 2 to 6 with 1/55. Index 1 is never
    /// returned.
    /// </summary>
    private int ChooseRandomFloor()
    {
        if (UnityEngine.Random.Range(0, 11) <= 9)
        {
            if (UnityEngine.Random.Range(0, 10) <= 6)
                return 0; // Basic tile
            return 7;
        }
        return UnityEngine.Random.Range(2, 7);
    }

    /// <summary>
    /// Same exclusive-bound ranges: 0 (basic) with chance 6/11; otherwise, 10 times in 11, a fair
    /// pick of 1 or 2, giving each 25/121 (about 21%); and 3 with 5/121 (about 4%).
    /// </summary>
    private int ChooseRandomWall()
    {
        if (UnityEngine.Random.Range(0, 11) <= 5)
        {
            // Basic Wall
            return 0;
        }
        if (UnityEngine.Random.Range(0, 11) <= 9)
        {
            // Either a windowed or wall
            if (UnityEngine.Random.Range(0, 2) == 0) return 1;
            return 2;
        }
        return 3;
    }

    /// <summary>
    /// The price doubles with each owned cell, 500 * 2^n, so the two starting cells make the next
    /// one cost 2000 and three make it 4000.
    /// </summary>
    private void CalculateExpandCost()
    {
        int floorCount = 0;
        for (int x = 0; x < purchasedFloors.GetLength(0); x++)
        {
            for (int y = 0; y < purchasedFloors.GetLength(1); y++)
            {
                if (purchasedFloors[x, y])
                {
                    floorCount++;
                }
            }
        }

        try
        {
            // checked covers both the float-to-int cast and the multiply. 22 cells give
            // 2,097,152,000, which fits in an int, but 23 would give 4,194,304,000, so from 23
            // cells on the catch pins the price at int.MaxValue.
            expandCost = checked((int)Mathf.Pow(2, floorCount) * 500);
        }
        catch (OverflowException)
        {
            expandCost = int.MaxValue;
        }
    }

    /// <summary>
    /// Buys cell (x, y) if it is in range, not yet owned and affordable, then redraws and plays the
    /// sale sound. An unaffordable try plays the failure sound, and an out-of-range or owned cell
    /// returns silently. Any in-range unowned cell is accepted, not only one next to the floor.
    /// </summary>
    public void AttemptPurchase(int x, int y)
    {
        if (IsFloorcellValid(x, y))
        {
            if (!IsFloorcellPurchased(x, y))
            {
                // expandCost is never negative, so the cast to ulong keeps its value; the price
                // checked is the one computed at the last regeneration.
                if ((ulong)expandCost <= GameManager.getInstance().cash)
                {
                    purchasedFloors[x, y] = true;
                    // Cash is taken only after the check, so this subtraction cannot go below
                    // zero.
                    GameManager.getInstance().cash -= (ulong)expandCost;

                    // Redrawing also recomputes expandCost for the next purchase and rebuilds
                    // every blueprint button with the new price.
                    RegenerateAll();

                    CursorPlacement.PlaySoundViaUI(Resources.Load<AudioClip>("SFX/ItemSell"));
                }
                else
                {
                    CursorPlacement.PlaySoundViaUI(Resources.Load<AudioClip>("SFX/BuyFail"));
                }
            }
        }
    }

    /// <summary>
    /// Bounds check against the grid's real dimensions; a null grid makes every coordinate invalid.
    /// </summary>
    bool IsFloorcellValid(int x, int y)
    {
        if (x < 0 || y < 0)
        {
            return false;
        }

        if (purchasedFloors == null)
        {
            return false;
        }

        if (x >= purchasedFloors.GetLength(0))
        {
            return false;
        }

        if (y >= purchasedFloors.GetLength(1))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Linear search of allSprites by exact name; returns the first match, or null when none
    /// matches, which leaves a blank sprite wherever that result is used.
    /// </summary>
    public Sprite getSprite(string filename)
    {
        foreach (Sprite s in allSprites)
        {
            if (s.name == filename)
            {
                return s;
            }
        }
        return null;
    }
}
