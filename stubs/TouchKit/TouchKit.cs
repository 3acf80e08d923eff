// Stand-in for Prime31.TouchKit (gesture library): swipe recognizers registered by the game; the host feeds
// swipes with TouchKit.Swipe, which raises the event of each recognizer whose direction and frame match.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31.TouchKit
{
    [Flags]
    public enum TKSwipeDirection
    {
        Left = 1,
        Right = 2,
        Up = 4,
        Down = 8,
        Horizontal = Left | Right,
    }

    public struct TKRect
    {
        public float x, y, width, height;

        public TKRect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }

        public bool contains(Vector2 p) { return p.x >= x && p.x <= x + width && p.y >= y && p.y <= y + height; }
    }

    public class TKSwipeRecognizer
    {
        readonly TKSwipeDirection swipesToDetect;

        public TKRect? boundaryFrame;

        public TKSwipeDirection completedSwipeDirection { get; private set; }

        public event Action<TKSwipeRecognizer> gestureRecognizedEvent;

        public TKSwipeRecognizer(TKSwipeDirection swipesToDetect) { this.swipesToDetect = swipesToDetect; }

        internal void Swipe(TKSwipeDirection dir, Vector2 position)
        {
            if ((swipesToDetect & dir) == 0 || (boundaryFrame.HasValue && !boundaryFrame.Value.contains(position)))
                return;
            completedSwipeDirection = dir;
            gestureRecognizedEvent?.Invoke(this);
        }
    }

    public class TouchKit
    {
        static TouchKit _instance;
        static readonly List<TKSwipeRecognizer> recognizers = new List<TKSwipeRecognizer>();

        // Swipe positions and boundary frames share this coordinate space (by default the screen's).
        public Vector2 designTimeResolution = new Vector2(Screen.width, Screen.height);

        public static TouchKit instance => _instance ?? (_instance = new TouchKit());

        static int generation = -1;

        // Recognizers belong to the engine world they were added in: StandIn.Engine.Reset drops them.
        static void Sync()
        {
            if (generation == StandIn.Engine.Generation) return;
            recognizers.Clear();
            generation = StandIn.Engine.Generation;
        }

        public static void addGestureRecognizer(TKSwipeRecognizer recognizer)
        {
            Sync();
            if (!recognizers.Contains(recognizer))
                recognizers.Add(recognizer);
        }

        public static void removeGestureRecognizer(TKSwipeRecognizer recognizer)
        {
            Sync();
            recognizers.Remove(recognizer);
        }

        // Host-only: one completed swipe in direction dir (a single direction) at position.
        public static void Swipe(TKSwipeDirection dir, Vector2 position)
        {
            Sync();
            foreach (var r in recognizers.ToArray())
                r.Swipe(dir, position);
        }
    }
}
