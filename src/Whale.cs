/*
 * A movable beam source. When a beam-pushing piece moves sideways into one of its beams, the
 * post-move message reaches PostMoveMessage, which shoves the whale the same way through TryMove.
 * After moving, TryMove has the state recompute beams and broadcasts its own post-move message, so
 * pushes can chain from whale to whale.
 */
using UnityEngine;
using System.Linq;

[MovementBarrier]
[Radius(0.8f), Height(3.0f), Agent]
public class Whale : Entity
{
    public const int MaxBeamLength = 20;

    public BeamDat[] beams;

    bool beamcollide;

    public Whale(Position pos, Position.Direction facing, GameState gamestate)
        : base(pos, facing, gamestate) {

            beams = new BeamDat[] { new BeamDat(this, Position.Direction.Up),
                                    new BeamDat(this, Position.Direction.Down),
                                    new BeamDat(this, Position.Direction.Left),
                                    new BeamDat(this, Position.Direction.Right) };

            drawcolorindex = (int)GameState.ColorIndex.Whale;
            movertype = MoverType.Whale;
            movesoundtype = SoundPlayer.SoundType.S_Whale;
            beamsource = true;
    }

    /// <summary>
    /// Each beam starts at length 2, so end is the adjacent cell, and it grows while end does not
    /// block light, stopping after 21. The visible part grows until its end holds another beam
    /// source. Both then drop by one, so with a blocker four cells out the length ends at 4,
    /// covering the whale's cell plus three clear cells.
    /// </summary>
    public void CalcBeams() {
        for (int i = 0; i < 4; ++i) {
            Position.Direction d = (Position.Direction) i;
            BeamDat b = beams[i];

            b.dir = d;
            b.length = 2;
            b.oldvisiblelength = b.visiblelength;

            b.visiblelength = 2;

            b.oldblocker = b.blocker;

            b.blocker = null;
            while (!gamestate.BlocksLight(b.end, ref b.blocker)) {
                b.length++;

                if (b.length > MaxBeamLength)
                    break;
            }

            b.visiblelength = 2;
            while (b.visiblelength < b.length) {
                if (gamestate.At(b.visibleend).Any(e => e.beamsource))
                    break;
                b.visiblelength++;
            }

            b.length     -= 1;
            b.visiblelength -= 1;
        }
    }

    public override bool PostMoveMessage(Entity e, Position.Direction d, MoverType othertype, float delay) {
        Position p = d.ToPosition();
        Position targetpos = e.pos;

        if (targetpos == pos)
            return false;

        if (!e.pushesbeam)
            return false;

        // Only side-on entry counts: a horizontal move ending in the whale's column, or a vertical
        // move ending in its row, onto a beam cell or the cell just past a beam's end.
        if ((p.x != 0 && targetpos.x == pos.x) ||
             (p.y != 0 && targetpos.y == pos.y)) {

            if (beams.Any(b => {
                return b.ContainsPos(targetpos) || (b.end + b.dir == targetpos);
            })) {
                if (gamestate.WasOccupied(targetpos))
                    return false;

                // The flag makes TryMove time the hit against a Beam (0.1), so a block gives (1 −
                // 0.3 − 0.05) = 0.65 TurnLength.
                beamcollide = true;
                bool moved = TryMove(d, othertype, delay);
                if (moved && e.GetType() == typeof(Player))
                    gamestate.day = false;
                beamcollide = false;

                return moved;
            }
        }

        return false;
    }

    /// <summary>
    /// Unlike Entity.TryMove, this takes no position backup and checks no sister. It only checks
    /// for a barrier at the target and whether the whale already moved this turn.
    /// </summary>
    public override bool TryMove(Position.Direction d, MoverType othertype, float delay) {
        float finaldelay = delay + Entity.TimeToCollision(othertype, beamcollide ? MoverType.Beam : movertype);

        gamestate.BroadcastMessage(this, d, movertype, finaldelay);

        Position target = pos + d;

        bool barrier = gamestate.At(target).Any(e => e.movementbarrier);

        bool canmove = !barrier && lastmovedir == Position.Direction.MAX;

        if (canmove) {
            Translate(d, finaldelay);

            gamestate.CalcBeams();

            gamestate.PostMoveMessage(this, d, movertype, finaldelay);

            return true;
        }

        return false;
    }

    public override Entity Clone(GameState gs) {
        return new Whale(new Position(pos), facing, gs);
    }
}
