/*
 * A pushable block that stops movement and light, pushes beams and is pushed by them.
 */
using UnityEngine;

[MovementBarrier]
[PushesBeam]
[BeamPushes]
[BlocksLight]
[Height(4.0f), Radius(0.6f), DrawColor(0x4d, 0xaf, 0x4a)]
[Agent]
public class Block : Entity
{
    public Block(Position pos, Position.Direction facing, GameState gamestate) : base(pos, facing, gamestate) {
        drawcolorindex = (int)GameState.ColorIndex.Block;
        movertype = MoverType.Block;
        movesoundtype = SoundPlayer.SoundType.S_Block;
    }

    /// <summary>
    /// Pushed when a mover's target is this cell, and delays accumulate along a chain. From a
    /// player move with delay 0, a push into this block and then another block starts them at 0.45
    /// and 0.85 TurnLength.
    /// </summary>
    public override void PreMoveMessage(Entity e, Position.Direction d, MoverType othertype, float delay) {
        Position target = e.pos + d;
        if (target != pos)
            return;

        TryMove(d, othertype, delay);
    }

    public override Entity Clone(GameState gs) {
        return new Block(new Position(pos), facing, gs);
    }
}
