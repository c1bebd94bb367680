/*
 * A fixed tile with no barrier or light flags, so movers pass over it. Clone returns the same
 * instance instead of a copy.
 */
using UnityEngine;


[Height(4.0f), OnlyOne, Radius(0.75f)]
public class StartTile : Entity
{
    public StartTile(Position pos, Position.Direction facing, GameState gamestate) : base(pos, facing, gamestate) {
        drawcolorindex = (int)GameState.ColorIndex.StartTile;
        movertype = MoverType.Wall;
        upper = true;
    }

    public override Entity Clone(GameState gs) {
        return this;
    }
}
