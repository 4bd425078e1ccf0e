/*
 * Graph over nodes of type L that gives the cost between two nodes and the neighbours of a node.
 */
using System.Collections.Generic;

public interface WeightedGraph<L> {
    int Cost(L a, L b);
    IEnumerable<L> Neighbors(L id);
}
