/*
 * A whale that never moves: its TryMove refuses every push, so an entity entering its beam does
 * not shift it. It keeps the beam-source flag set by the Whale constructor.
 */
using UnityEngine;

/// <summary>
/// Attributes are read without inheritance, so Whale's Radius, Height, Agent and MovementBarrier
/// are repeated here.
/// </summary>
[Radius(0.8f), Height(3.0f), Agent, MovementBarrier]
public class StaticWhale : Whale
{
    public BeamDat[] beams;

    public StaticWhale(Position pos, Position.Direction facing, GameState gamestate)
       : base(pos, facing, gamestate) {
        beams = new BeamDat[] { new BeamDat(this, Position.Direction.Up),
                                new BeamDat(this, Position.Direction.Down),
                                new BeamDat(this, Position.Direction.Left),
                                new BeamDat(this, Position.Direction.Right) };

        drawcolorindex = (int)GameState.ColorIndex.Wall;
        movertype = MoverType.StaticWhale;
        movesoundtype = SoundPlayer.SoundType.S_Whale;
    }

    public override bool TryMove(Position.Direction d, MoverType othertype, float delay) {
        return false;
    }

    public override Entity Clone(GameState gs) {
        return new StaticWhale(new Position(pos), facing, gs);
    }
}
