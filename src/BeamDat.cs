/*
 * Stores one whale ray per direction: its full and visible lengths, their previous values, and the
 * entities that stopped them.
 */
using UnityEngine;

public class BeamDat {
    public Whale owner;
    public Position.Direction dir;

    public int length;
    public int oldvisiblelength;

    public Entity oldblocker;

    public int visiblelength;
    public Entity blocker;

    public BeamDat(Whale owner, Position.Direction dir) {
        this.owner = owner;
        this.dir = dir;
    }

    public Position end => owner.pos + (length-1) * dir.ToPosition();
    public Position visibleend => owner.pos + (visiblelength-1) * dir.ToPosition();

    /// <summary>
    /// Length counts the owner's own cell, so length 3 covers owner.pos and the next two cells
    /// along dir. Cells outside the owner's row and column are rejected before the walk.
    /// </summary>
    public bool ContainsPos(Position p) {
        if (p.x != owner.pos.x && p.y != owner.pos.y)
            return false;

        Position beamdir = dir.ToPosition();

        for (int i = 0; i < length; ++i) {
            Position beampos = owner.pos + i*beamdir;
            if (beampos == p) {
                return true;
            }
        }

        return false;
    }
}
