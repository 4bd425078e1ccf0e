/*
 * Finds shortest paths on a grid of walkable cells. RectangleGrid gives each cell its four
 * orthogonal walkable neighbours at unit cost, PriorityQueue hands out the lowest-priority cell,
 * and AStarSearch expands cells by cost plus heuristic, then walks cameFrom links back from the
 * goal.
 */
using System;
using System.Collections.Generic;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;

public class PriorityQueue {
    Dictionary<IntVector2, int> elements = new Dictionary<IntVector2, int>();

    public PriorityQueue() { }

    public int Count {
        get { return elements.Keys.Count; }
    }

    /// <summary>
    /// Re-enqueuing a cell replaces its old priority, so each cell appears at most once.
    /// </summary>
    public void Enqueue(IntVector2 item, int priority) {
        if (elements.ContainsKey(item)) {
            elements.Remove(item);
        }
        elements.Add(item, priority);
    }

    /// <summary>
    /// Scans every entry, so each call is linear in queue size, and on ties the first entry
    /// enumerated wins. An empty queue makes bestItem.Value throw, so callers check Count first.
    /// </summary>
    public IntVector2 Dequeue() {
        IntVector2? bestItem = null;
        foreach (var item in elements) {
            if (!bestItem.HasValue) {
                bestItem = item.Key;
            } else if (item.Value < elements[bestItem.Value]) {
                bestItem = item.Key;
            }
        }
        elements.Remove(bestItem.Value);
        return bestItem.Value;
    }
}

public class RectangleGrid : WeightedGraph<IntVector2> {
    /// <summary>
    /// grid[y][x] is true when that cell is walkable.
    /// </summary>
    private bool[][] grid;

    private static readonly IntVector2[] DIRECTIONS = new IntVector2[] {
    new IntVector2(1, 0),
    new IntVector2(0, -1),
    new IntVector2(-1, 0),
    new IntVector2(0, 1)
} ;

    public RectangleGrid(bool[][] grid) {
        this.grid = grid;
    }

    /// <summary>
    /// Rows are indexed by y and columns by x, and each row's own length is checked.
    /// </summary>
    public bool InBounds(IntVector2 id) {
        return (0 <= id.y && id.y < grid.Length) && (0 <= id.x && id.x < grid[id.y].Length);
    }

    public int Cost(IntVector2 a, IntVector2 b) {
        return 1;
    }

    public IEnumerable<IntVector2> Neighbors(IntVector2 id) {
        foreach (IntVector2 direction in DIRECTIONS) {
            IntVector2 next = id + direction;
            if (InBounds(next) && grid[next.y][next.x]) {
                yield return next;
            }
        }
    }
}

namespace BrataRen.MergeKingdom.Pathfinding {
    public class AStarSearch {
        public delegate int Heuristic(IntVector2 a, IntVector2 b);

        WeightedGraph<IntVector2> graph;
        Heuristic heuristic;

        Dictionary<IntVector2, IntVector2> cameFrom = new Dictionary<IntVector2, IntVector2>();
        Dictionary<IntVector2, int> costSoFar = new Dictionary<IntVector2, int>();

        public AStarSearch(WeightedGraph<IntVector2> graph, Heuristic heuristic) {
            this.graph = graph;
            this.heuristic = heuristic;
        }

        public IntVector2[] Search(IntVector2 start, IntVector2 goal) {
            var frontier = new PriorityQueue();
            frontier.Enqueue(start, 0);

            cameFrom[start] = start;
            costSoFar[start] = 0;

            while (frontier.Count > 0) {
                var current = frontier.Dequeue();

                if (current.Equals(goal)) {
                    break;
                }

                foreach (var next in graph.Neighbors(current)) {
                    var newCost = costSoFar[current] + graph.Cost(current, next);
                    // A neighbour is queued again only when first reached or reached more cheaply,
                    // and its parent becomes current.
                    if (!costSoFar.ContainsKey(next) || (newCost < costSoFar[next])) {
                        costSoFar[next] = newCost;
                        var priority = newCost + heuristic(next, goal);
                        frontier.Enqueue(next, priority);
                        cameFrom[next] = current;
                    }
                }
            }

            var path = new List<IntVector2>();
            var node = goal;

            // The returned path leaves out start and ends with goal; start equal to goal gives an
            // empty array, and a goal never reached returns null.
            while (node != start) {
                if (!cameFrom.ContainsKey(node)) {
                    cameFrom.Clear();
                    costSoFar.Clear();
                    return null;
                }
                path.Insert(0, node);
                node = cameFrom[node];
            }

            // Clearing both maps lets the same instance run another search.
            cameFrom.Clear();
            costSoFar.Clear();
            return path.ToArray();
        }
    }
}
