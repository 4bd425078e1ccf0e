using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Entitas;
using BrataRen.Framework.GUI;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Services;
using BrataRen.Framework.SceneAttach;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using UnityEngine;

/// <summary>
/// Shared helpers for isometric grid maths, number and time formatting, sorting layers, delayed
/// calls and entity lookups.
/// </summary>
public static class MergeKingdomUtils
{
    public const string INVALID_CHAR_PATTERN =
        @"[^A-z0-9_$£&+,:;=?@#|’<>.^*()%!'€ \-]";

    /// <summary>
    /// Returns the vector's direction scaled to size; a zero vector normalizes to zero, so the
    /// result is then zero whatever the size.
    /// </summary>
    public static Vector3 SetVectorLength(Vector3 vector, float size) {

        //normalize the vector
        Vector3 vectorNormalized = Vector3.Normalize(vector);

        //scale the vector
        return vectorNormalized *= size;
    }

    /// <summary>
    /// Converts a footprint column coordinate to a cartesian coordinate value
    /// </summary>
    /// <param name="worldRow">the row in world space that row anchor is located at</param>
    /// <param name="fpCol">footprint column value</param>
    /// <param name="footprint">footprint data vo</param>
    /// <returns>cartesian coordinate value for row</returns>
    public static int FootprintColToCartCoord(int worldRow, int fpCol, FootprintDataVO footprint)
    {
        // Shifts the footprint column so the anchor column lands on worldRow; e.g. ColAnchor 1,
        // fpCol 0 gives worldRow - 1.
        return worldRow + fpCol - footprint.ColAnchor;
    }

    /// <summary>
    /// Converts a footprint row coordinate to a cart coord value
    /// </summary>
    /// <param name="worldCol">the col in world space that column anchor is located at</param>
    /// <param name="fpRow">column value</param>
    /// <param name="footprint">FootprintDataProvider data</param>
    /// <returns>Cart coord value for column</returns>
    public static int FootprintRowToCartCoord(int worldCol, int fpRow, FootprintDataVO footprint){
        // Footprint rows are counted from the bottom, so both the row and the anchor are flipped
        // to count from the top before offsetting.
        int fpRowFromTop = footprint.Rows - 1 - fpRow;
        int anchorRowFromTop = footprint.Rows - 1 - footprint.RowAnchor;
        // Example: Rows 3, RowAnchor 0, fpRow 2 gives fpRowFromTop 0 and anchorRowFromTop 2, so
        // worldCol - 2.
        return worldCol + fpRowFromTop - anchorRowFromTop;
    }
    

    /**
     * SignedDistancePlanePoint
     **************************************************************************
     * Calculates the distance from a point to the given plane, fairly straight forward math.
     * Get the shortest distance between a point and a plane. The output is signed so it holds
     * information as to which side of the plane normal the point is.
     **************************************************************************
     * Has these parameters:
     *
     * @param planeNormal a Vector3 of the normal of the plane
     * @param planePoint a point on a plane
     * @param point a point in the world
     * @return the signed distance from the plane
     */

    public static float SignedDistancePlanePoint(Vector3 planeNormal, Vector3 planePoint, Vector3 point)
    {
        // This equals a true distance only when planeNormal is unit length; otherwise it is scaled
        // by the normal's magnitude.
        return Vector3.Dot(planeNormal, (point - planePoint));
    }

    /**
     * ProjectVectorOnPlane
     **************************************************************************
     * Projects a vector onto a plane defined by a normal orthogonal to the plane.
     **************************************************************************
     * Has these parameters:
     *
     * @param planeNormal normal used to define the plane
     * @param vector the vector to project onto the plane
     */
    public static Vector3 ProjectVectorOnPlane(Vector3 planeNormal, Vector3 vector)
    {
        // Subtracts the component along the normal, which assumes planeNormal is unit length.
        return vector - (Vector3.Dot(vector, planeNormal) * planeNormal);
    }

    /**
        * ProjectPointOnPlane
        **************************************************************************
        * Project a point onto a plane.
        *
        **************************************************************************
        * Makes use of SetVectorLength and SignedDistancePlanePoint to get
        * the nearest point on a plane from another point. Creates a vector of the
        * plane normal times the opposite distance to the point in the plane, then moves
        * the virtual point by that distance.
        */
    public static Vector3 ProjectPointOnPlane(Vector3 planeNormal, Vector3 planePoint, Vector3 point)
    {
        //First calculate the distance from the point to the plane:
        float distance = SignedDistancePlanePoint(planeNormal, planePoint, point);

        //Reverse the sign of the distance
        distance *= -1;

        //Get a translation vector
        Vector3 translationVector = SetVectorLength(planeNormal, distance);

        // The distance is positive on the normal's side, so it is negated to move the point back
        // onto the plane.
        return point + translationVector;
    }

    public static Vector2 GetCartCoordUnderMouse(IsoTransform isoTransform)
    {
        return isoTransform.ScreenToCart(GestureController.GetTouchPos());
    }

    public static bool IsPosInScreen (Vector3 worldPos)
    {
        // The viewport runs 0..1 on both axes; the strict comparisons treat points exactly on the
        // edge as off screen.
        Vector3 viewportPos = Camera.main.WorldToViewportPoint(worldPos);
        return viewportPos.x > 0 && viewportPos.x < 1
                                 && viewportPos.y > 0 && viewportPos.y < 1
            ;
    }


    /// <summary>
    /// Returns the cartsian size of the grid cell based on the pixel per unit of sprite.
    /// </summary>
    public static Vector2 GetGridCellSize (Vector2 spriteSize, float pixelsPerUnit)
    {
        // Example: a 256x128 pixel sprite at 100 pixels per unit gives a 2.56x1.28 cell.
        return spriteSize / pixelsPerUnit;
    }

    public static void SetLayerRecursive(this GameObject o, int layer) {
        SetLayerInternal (o.transform, layer);
    }

    private static void SetLayerInternal(Transform t, int layer) {
        t.gameObject.layer = layer;
        // Visits every descendant, active or not, so the whole hierarchy ends on the same layer.
        foreach(Transform t2 in t)
            SetLayerInternal(t2, layer);
    }

    public static string GetFormattedValue(string formatString, double val)
    {
        // Values below 10 keep every decimal digit, e.g. 2.5 stays "2.5", because no format is
        // applied.
        if (val < 10)
        {
            return val.ToString();
        }
        else if (val < 1000)
        {
            return val.ToString(formatString);
        }

        string letterName = string.Empty;

        // Divides by 1000 per suffix step; e.g. 1234567 with "#.##" becomes 1.234567 with "m",
        // printed "1.23m". Past the last suffix the value is left at 1000 or more.
        for (long i = 0; val >= 1000 && i < naming.Length; i++)
        {
            val /= 1000;
            letterName = naming[i];
        }

        return val.ToString(formatString) + letterName;
    }
    
    public static string GetFormattedCeilingValue(double amount)
    {
        // Rounding is applied to the raw amount before suffix scaling, so 9.2 becomes 10 and
        // prints "10".
        return GetFormattedValue("#.##", Math.Ceiling(amount));
    }
    
    public static string GetFormattedFloorValue(double amount)
    {
        return GetFormattedValue("#.##", Math.Floor(amount));
    }

    public static void TweenEntityToUIWorldPos(Entity entity, string panelId, string uiEntityId, float duration)
    {
        var worldPos = GetUIObjectWorldPosition(panelId, uiEntityId);
        // The target is read once at start, so later movement of the UI element is not followed.
        entity.MoveToPosition(worldPos, duration, Easing.Functions.CircularEaseOut);
    }
    
    public static Vector3 GetUIObjectWorldPosition(string panelId, string uiEntityId)
    {
        var gui = ServiceLocator.Instance.GetService<DraneDex>();
        var panelView = gui.GetPanelView(panelId);
        var rectTransform = panelView.GetView<DraneDexRectView>(uiEntityId).rectTransform;
        // The rect centre is in the RectTransform's local space and is converted to world space
        // here.
        return rectTransform.TransformPoint(rectTransform.rect.center);
    }

    public static void SetEntitySpriteSortingLayer(Entity entity, string sortingLayerName)
    {
        if (entity != null && entity.hasView)
        {
            var renderers = entity.transform.GetComponentsInChildren<SpriteRenderer>();

            foreach (var renderer in renderers)                        {
                // With an empty name the first renderer's layer is adopted and then applied to
                // every following renderer.
                if (string.IsNullOrEmpty(sortingLayerName))
                {
                    sortingLayerName = renderer.sortingLayerName;
                }

                renderer.sortingLayerName = sortingLayerName;
            }
        }
    }

    public static void SetSpriteSortingLayer(Transform entity, string sortingLayerName)
    {
        var renderers = entity.transform.GetComponentsInChildren<SpriteRenderer>();
                
        foreach (var renderer in renderers)                        {
            if (string.IsNullOrEmpty(sortingLayerName))
            {
                sortingLayerName = renderer.sortingLayerName;
            }
            renderer.sortingLayerName = sortingLayerName;
        }
    }

    public static int GetTimedCost(float currentTime, float hcPerMinuteCost)
    {
        // Any started minute counts as a full one and a minimum of one is charged; e.g. 90 s at
        // 2.5 per minute gives 2 minutes, 5, then 6.
        int minutesPassed = ((int) (currentTime / 60)) + 1;

        return (int) (hcPerMinuteCost * minutesPassed) + 1;
    }

    public static string GetFormattedTime(float time) 
    {
        // Fractions of a second are truncated; days, hours, minutes and seconds come from one
        // TimeSpan.
        var ts = new TimeSpan(0, 0, (int)time);
        var format = string.Empty;
        // Only non-zero parts are added, using fixed indexes into one argument list; e.g. 3725
        // gives "1h 2m 05s", and zero or negative time gives an empty string.
        if (ts.Days > 0)
            format += "{0}d ";
        if (ts.Hours > 0)
            format += "{1}h ";
        if (ts.Minutes > 0) {
            if (ts.Minutes < 10)
                format += "{2:D1}m ";
            else
                format += "{2:D2}m ";
        }
        if (ts.Seconds > 0)
            format += "{3:D2}s";
        return string.Format (format, ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
    }

    public static Vector3 GetWorldSizeOfSprite (Camera camera, SpriteRenderer renderer, Transform targetTransform)
    {
        Sprite sprite = renderer.sprite;

        Vector2 size = sprite.rect.size;
            
        Vector2 spriteSize = size / sprite.pixelsPerUnit;

        Vector3 worldSize = spriteSize;
        worldSize.x *= targetTransform.localScale.x;
        worldSize.y *= targetTransform.localScale.y;

        return worldSize;
    }

    public static TimeSpan GetRemainingTournamentTime (TournamentTime tournamentTime)
    {
        double serverTime = tournamentTime.serverTime;
        double endDate = tournamentTime.endDate;

        // serverTime is Unix time in milliseconds while endDate is Unix time in seconds, so each
        // uses its own Add call.
        DateTime serverTimeDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddMilliseconds(serverTime);
        DateTime endTimeDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(endDate);

        TimeSpan span = endTimeDateTime - serverTimeDateTime;

        return span;
    }

    public static string GetTournamentEndString (TournamentTime tournamentTime)
    {
        double serverTime = tournamentTime.serverTime;
        double endDate = tournamentTime.endDate;

        DateTime serverTimeDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddMilliseconds(serverTime);
        DateTime endTimeDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(endDate);

        TimeSpan span = endTimeDateTime - serverTimeDateTime;

        string endTime = GetFormattedTime((float) span.TotalSeconds);

        return endTime;
    }

    /// <summary>
    /// Returns true if the string holds a character outside the allowed set
    /// </summary>
    public static bool ContainsInvalidCharacter(string st)
    {
        // Regex.Match does not accept a null string.
        Regex regex = new Regex(INVALID_CHAR_PATTERN);

        var match = regex.Match(st);

        return match.Success;
    }

    public static string GetLeaderboardExtension(int number)
    {
        int lastTwoDigits = number % 100;
        // 11, 12 and 13 (also 111, 212 and so on) take "th" despite their last digit; e.g. 21
        // gives "st", 112 gives "th".
        if (lastTwoDigits >= 11 && lastTwoDigits <= 13)
            return "th";

        if (number % 10 == 1) 
            return "st";
            
        if (number % 10 == 2)
            return "nd";

        if (number % 10 == 3)
            return "rd";
        
        return "th";
    }

    public static void DelayedCall(float time, Action callback, bool ignoreTimeScale = false)
    {
        // The real-time wait ignores Time.timeScale, so pausing or slowing the game does not delay
        // the callback.
        if (ignoreTimeScale)
        {
            SceneAttachment.AttachCoroutine(WaitForRealSeconds(time, callback));
        }
        else
        {
            SceneAttachment.AttachCoroutine(WaitForUnitySeconds(time, callback));
        }
        
    }

    public static IEnumerator WaitForUnitySeconds(float time, Action callback)
    {
        yield return new WaitForSeconds(time);
        if (callback != null)
        {
            callback();
        }
    }

    public static IEnumerator WaitForRealSeconds(float time, Action callback)
    {
        float startTime = Time.realtimeSinceStartup;
        // Polls once per frame, so the callback runs on the first frame after the time has
        // elapsed.
        while (Time.realtimeSinceStartup - startTime < time) {
            yield return null;
        }
        
        if (callback != null)
        {
            callback();
        }
    }


    private static Predicate<Entity> KeepPredicate = (o) => o.gameObject.type == GameObjectType.KEEP;
    public static Entity GetKeepObject()
    {
        var list = Pools.sharedInstance.game.GetGroup(Matcher.AllOf(GameMatcher.GameObject, GameMatcher.Recipe, GameMatcher.Grid).NoneOf(GameMatcher.Cloud, GameMatcher.CoinBag)).GetEntities().ToList();
        // Returns null when no keep exists; with several, the first in group order wins.
        return list.Find(KeepPredicate);
    }
    
    private static readonly string[] naming =
    {
        "k", "m", "b", "t",
        "a",
        "b",
        "c", 
        "d",
        "aa",
        "bb",
        "cc",
        "dd"
    };
    
    public static Color RGBToColor(int r, int g, int b)
    {
        return new Color(r / 256f, g / 256f, b / 256f);
    }

    public static List<Entity> GetAllHeroes(DataProvider dataProvider)
    {
        List<Entity> heroes = new List<Entity>();

        var entities = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.View, GameMatcher.GameObject, GameMatcher.Knight));
        foreach (var entity in entities)
        {
            if (entity != null && entity.hasGameObject && !string.IsNullOrEmpty(entity.gameObject.id))
            {
                if (dataProvider.IsHero(entity.gameObject.id))
                {
                    heroes.Add(entity);
                }
            }
        }

        return heroes;
    }

    public static List<Entity> GetAllGearHolders()
    {
        var entities = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.View, GameMatcher.GameObject, GameMatcher.GearHolder, GameMatcher.Hut));
        return new List<Entity>(entities);
    }

    public static Rect GetWorldRect(RectTransform rt, Vector2 scale)
    {
        // Convert the rectangle to world corners and grab the top left
        Vector3[] corners = new Vector3[4];
        // GetWorldCorners fills a caller-supplied array that must hold four entries.
        rt.GetWorldCorners(corners);
        Vector3 topLeft = corners[0];
 
        // Rescale the size appropriately based on the current Canvas scale
        Vector2 scaledSize = new Vector2(scale.x * rt.rect.size.x, scale.y * rt.rect.size.y);

        return new Rect(topLeft, scaledSize);
    }

}
