using UnityEngine;

[BlocksLight]
[Radius(1.0f), Height(4.0f), MovementBarrier]
public class Wall : Entity
{
    public Wall(Position pos, Position.Direction facing, GameState gamestate) : base(pos, facing, gamestate) {
        drawcolorindex = (int)GameState.ColorIndex.Wall;
        movertype = MoverType.Wall;
    }

    public override Entity Clone(GameState gs) {
        // Returned as is, not copied, so every cloned state shares this wall.
        return this;
    }
}
