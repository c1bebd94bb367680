/*
 * The player piece: it stops movement and light, pushes beams and is pushed by them.
 */
using UnityEngine;

[BeamPushes]
[BlocksLight]
[PushesBeam]
[OnlyOne]
[MovementBarrier]
[Agent]
[Height(8.0f), Radius(0.5f)]
public class Player : Entity
{
    public Player(Position pos, Position.Direction facing, GameState gamestate) : base(pos, facing, gamestate) {
        drawcolorindex = (int)GameState.ColorIndex.Player;
        movertype = MoverType.Player;
        movesoundtype = SoundPlayer.SoundType.S_Player;
    }

    /// <summary>
    /// Shoved like a block when a mover heads into this cell. A block entering it adds (1 − 0.3 −
    /// 0.25) = 0.45 TurnLength to the delay.
    /// </summary>
    public override void PreMoveMessage(Entity e, Position.Direction d, MoverType othertype, float delay) {
        Position target = e.pos + d;
        if (target != pos)
            return;

        TryMove(d, othertype, delay);
    }

    public override Entity Clone(GameState gs) {
        return new Player(new Position(pos), facing, gs);
    }
}
