/*
 * A goal tile that is not a movement barrier, so movers can share its cell. Clone returns this
 * same instance instead of a copy.
 */
using UnityEngine;

[OnlyOne]
[Radius(0.75f), Height(4.0f)]
public class EndTile : Entity
{
    public EndTile(Position pos, Position.Direction facing, GameState gamestate) : base(pos, facing, gamestate) {
        drawcolorindex = (int)GameState.ColorIndex.EndTile;
        movertype = MoverType.Wall;
        upper = true;
    }

    public override Entity Clone(GameState gs) {
        return this;
    }
}
