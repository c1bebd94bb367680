/*
 * Holds a puzzle's complete state: an ordered entity list plus a per-cell index, a per-type index
 * and a flat beam list, all of which must stay consistent with each other. AddEntity and
 * RemoveEntity update these structures one entity at a time, while bulk changes (Read, Clone,
 * Rotate, the flips) rebuild them through PostDeserialize, which also recomputes beams, turn
 * length, day and win. A turn runs PreMoveCalcs, PreMove on every entity, a TryMove, then
 * PostMoveCalcs; DoInput drives the player this way and AutomaticTick drives beam pushes. Entities
 * reach back into the state during moves through the message broadcasts and the position backup
 * stack. Saving writes a version, the day flag and each entity, and Read consumes entities until
 * the stream ends.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameState
{
    /// <summary>
    /// Written as an Int16 header; Read expects a day flag only when the stored version is above 2,
    /// and hands the version on to Entity.Read.
    /// </summary>
    public const int version = 4;

    /// <summary>
    /// Slots of RenderLevel.GameColors; the entities' drawcolorindex values pick from them.
    /// </summary>
    public enum ColorIndex { Background, Wall, Block, Whale, Player, Beam, StartTile, EndTile, MainTile }

    /// <summary>
    /// The authoritative order: hashing, equality and the position snapshots all index entities by
    /// their place in this list.
    /// </summary>
    public List<Entity> entities;
    /// <summary>
    /// Keys rely on Position's value equality; they are stored as copies, so moving an entity's own
    /// Position object can't alter a key.
    /// </summary>
    public Dictionary<Position, List<Entity>> entitybuckets;
    /// <summary>
    /// Only seven types are registered, in RebuildBuckets; adding or getting any other entity type
    /// throws KeyNotFoundException.
    /// </summary>
    public Dictionary<Type, List<Entity>> entitytypebuckets;
    /// <summary>
    /// False after construction and for saves of version 2 or lower; CheckDaytime toggles it.
    /// </summary>
    public bool day;
    public bool won;
    private Player player;

    public List<BeamDat> beams = new List<BeamDat>();

    /// <summary>
    /// A stack of snapshots, each one parallel to entities as the list stood at BackupPositions
    /// time.
    /// </summary>
    List<List<Position>> positionbaks = new List<List<Position>>();

    public GameState()
    {
        entities = new List<Entity>();
        RebuildBuckets();
    }

    /// <summary>
    /// Finds whether a light-blocking entity left p this turn, taking its previous cell as pos -
    /// lastmovedir; for an entity now at (2,3) that moved Down (0,1), this gives (2,3) + Up =
    /// (2,2).
    /// </summary>
    public bool WasOccupied(Position p)
    {
        foreach (Entity e in entities) {
            if (e.blockslight && e.lastmovedir != Position.Direction.MAX
              && e.pos - e.lastmovedir == p) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Unseen cells get an empty bucket that is stored, so plain lookups grow the dictionary;
    /// callers receive the live list, not a copy.
    /// </summary>
    public List<Entity> At(Position p)
    {
        List<Entity> candidate;
        if (!entitybuckets.TryGetValue(p, out candidate))
        {
            candidate = new List<Entity>();
            entitybuckets.Add(new Position(p), candidate);
        }

        return candidate;
    }

    void PopulateBeamList()
    {
        beams = Get<Whale>().SelectMany(w => ((Whale)w).beams ).ToList();
        beams.AddRange(Get<StaticWhale>().SelectMany(w=>((Whale)w).beams));
    }


    /// <summary>
    /// Rotated maps (x,y) to (y,-x), e.g. (2,5) to (5,-2); every key in the cell index goes stale,
    /// so a full rebuild follows.
    /// </summary>
    public void Rotate()
    {
        entities.ForEach(e => { e.pos = e.pos.Rotated(); e.facing = Utility.Rotate(e.facing); });
        PostDeserialize();
    }

    public void HFlip()
    {
        entities.ForEach(e => { e.pos = e.pos.HFlipped(); e.facing = Utility.HFlip(e.facing); });
        PostDeserialize();
    }

    public void VFlip()
    {
        entities.ForEach(e => { e.pos = e.pos.VFlipped(); e.facing = Utility.VFlip(e.facing); });
        PostDeserialize();
    }


    /// <summary>
    /// Buckets are rebuilt first because beam calculation and the checks that follow look cells up;
    /// First throws if the state holds no Player.
    /// </summary>
    void PostDeserialize()
    {
        RebuildBuckets();
        PopulateBeamList();
        PostMoveCalcs();
        player = (Player)(Get<Player>().First());
        SanityCheck();
    }

    void ZeroLastMovedDirs()
    {
        foreach (Entity e in entities)
        {
            e.lastmovedir = Position.Direction.MAX;
            e.animdelay = 0f;
        }
    }

    /// <summary>
    /// MAX in lastmovedir marks "has not moved this turn", which WasOccupied, RestorePositions and
    /// AutomaticTick all test.
    /// </summary>
    void PreMoveCalcs()
    {
        ZeroLastMovedDirs();
        Level.ThisTurnLength = 0f;
    }
    public void PostMoveCalcs()
    {
        CalcBeams();
        // Adds one TurnLength on top of whatever the move accumulated since PreMoveCalcs reset it to
        // zero.
        Level.ThisTurnLength += Level.TurnLength;
        CheckDaytime();
        CheckWin();
    }

    public void CheckWin()
    {
        // Night always clears won, but during day won is only ever set to true, so it keeps its
        // earlier value when the player is off every EndTile.
        if (!day) { won = false; return; }
        var ends = Get<EndTile>();
        if (player != null && ends != null &&
          ends.Any(e => e.pos == player.pos))
        {
            won = true;
        }
    }

    public void CheckDaytime()
    {
        if (player==null) return;
        if (day)
        {
            // A beam's end cell is owner.pos + length × the direction offset; an owner at (1,1)
            // facing Right (-1,0) with length 3 ends at (-2,1). Standing there ends the day, and
            // standing on a StartTile at night starts it.
            if (beams.Any(b => b.owner.pos + b.length * b.dir.ToPosition() == player.pos))
                day = false;
        }
        else
        {
            if (Get<StartTile>().Any(ent => ent.pos == player.pos))
              day = true;
        }
    }

    /// <summary>
    /// Discards and refills both indexes from entities; an entity of an unregistered type makes the
    /// type-bucket indexer throw.
    /// </summary>
    void RebuildBuckets()
    {
        entitybuckets = new Dictionary<Position, List<Entity>>();
        entitytypebuckets = new Dictionary<Type, List<Entity>>();
        entitytypebuckets.Add(typeof(Block), new List<Entity>());
        entitytypebuckets.Add(typeof(Player), new List<Entity>());
        entitytypebuckets.Add(typeof(Wall), new List<Entity>());
        entitytypebuckets.Add(typeof(Whale), new List<Entity>());
        entitytypebuckets.Add(typeof(StartTile), new List<Entity>());
        entitytypebuckets.Add(typeof(EndTile), new List<Entity>());
        entitytypebuckets.Add(typeof(StaticWhale), new List<Entity>());
        foreach (Entity e in entities)
        {
            List<Entity> candidate;
            if (!entitybuckets.TryGetValue(e.pos, out candidate))
            {
                candidate = new List<Entity>();
                entitybuckets.Add(new Position(e.pos), candidate);
            }
            candidate.Add(e);
            entitytypebuckets[e.GetType()].Add(e);
        }
    }

    /// <summary>
    /// With temp set, e goes only into its cell bucket; otherwise it also joins entities and its
    /// type bucket, and a beam source, cast to Whale, contributes its beams. The player reference
    /// is updated in both cases.
    /// </summary>
    public void AddEntity(Entity e, bool temp = false)
    {
        if (e.GetType() == typeof(Player))
            player = (Player)e;

        if (!temp)
        {
            if (e.beamsource)
            {
                Whale w = (Whale)e;
                beams.AddRange(w.beams);
            }
            entities.Add(e);
            entitytypebuckets[e.GetType()].Add(e);
        }

        List<Entity> candidate;
        if (!entitybuckets.TryGetValue(e.pos, out candidate))
        {
            candidate = new List<Entity>();
            entitybuckets.Add(new Position(e.pos), candidate);
        }
        candidate.Add(e);
    }

    /// <summary>
    /// e.pos must equal the key it was bucketed under, or the indexer throws. Empty cell buckets
    /// are pruned only on non-temp removal.
    /// </summary>
    public void RemoveEntity(Entity e, bool temp = false) // EFFECT:  IF NOT TEMP then REMOVES e if e is in entities otherwise does nothing
    {
        var candlist = entitybuckets[e.pos];
        candlist.Remove(e);

        if (!temp)
        {
            Type etype = e.GetType();
            entitytypebuckets[etype].Remove(e);
            entities.Remove(e);
            if (e.beamsource)
            {
                Whale w = (Whale)e;
                beams.RemoveAll(b => b.owner == w);
            }
            if (candlist.Count == 0)
                entitybuckets.Remove(e.pos);
        }

    }

    /// <summary>
    /// Checks three invariants: each bucket key equals its entities' positions, each entity sits in
    /// its own bucket, and each beam's owner is found at the owner's cell. These are only logged,
    /// not corrected.
    /// </summary>
    public void SanityCheck()
    {
        foreach (Position p in entitybuckets.Keys)
        {
            foreach (Entity e in entitybuckets[p])
            {
                if (e.pos != p)
                {
                    Debug.LogError("wrong bucket " + e + " - " + p);
                }
            }
        }
        foreach (Entity e in entities)
        {
            if (!entitybuckets[e.pos].Contains(e))
            {
                Debug.Log("couldn't find " + e);
            }
        }
        foreach (BeamDat bd in beams)
        {
            if (!this.At(bd.owner.pos).Any(w => bd.owner == w))
                Debug.Log("beam positioned at " + bd.owner.pos + " has no owner at that point.");
        }
        
    }

    public void CalcBeams()
    {
        this.Get<Whale>().ForEach(w => ((Whale)w).CalcBeams());
        this.Get<StaticWhale>().ForEach(w => ((StaticWhale)w).CalcBeams());
    }


    /// <summary>
    /// Reports the first light-blocking entity in bucket order; blocker is left untouched when
    /// nothing blocks.
    /// </summary>
    public bool BlocksLight(Position p, ref Entity blocker)
    {
        var es = this.At(p);
        foreach (Entity e in es)
        {
            if (e.blockslight)
            {
                blocker = e;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the live type bucket, so changes a caller makes to it bypass entities and the cell
    /// index.
    /// </summary>
    public List<Entity> Get<T>() where T : Entity // T is Wall, Block, Whale, StaticWhale, Player, StartTile, or EndTile
    {
        return entitytypebuckets[typeof(T)];
    }

    public Player Player()
    {
        return player;
    }


    /// <summary>
    /// Sends to every entity, the mover e included.
    /// </summary>
    public void BroadcastMessage(Entity e, Position.Direction d, Entity.MoverType othertype, float delay)
    {
        entities.ForEach(ent => ent.PreMoveMessage(e, d, othertype, delay));
    }

    /// <summary>
    /// Copies each Position, because Position is a mutable reference type and sharing it would let
    /// later moves change the snapshot.
    /// </summary>
    public void BackupPositions()
    {
        var snapshot = new List<Position>(entities.Count);
        for (int i = 0; i < entities.Count; i++)
        {
            snapshot.Add(new Position(entities[i].pos));
        }
        positionbaks.Add(snapshot);
    }

    /// <summary>
    /// Pops the newest snapshot, indexed against entities in the same order and count as at backup;
    /// a moved entity is sent one step opposite its lastmovedir, so only single-cell moves are
    /// undone.
    /// </summary>
    public void RestorePositions()
    {
        var snapshot = positionbaks[positionbaks.Count - 1];
        positionbaks.RemoveAt(positionbaks.Count - 1);
        for (int i = 0; i < entities.Count; i++)
        {
            Entity e = entities[i];
            Position p = snapshot[i];
            if (p != e.pos)
            {
                e.Translate(e.lastmovedir.Invert(),-1f); //force moving directly back into place without animation
                e.lastmovedir = Position.Direction.MAX;
            }
        }
    }
    /// <summary>
    /// Pops the newest snapshot without applying it, keeping the moves made since BackupPositions.
    /// </summary>
    public void DiscardPositions()
    {
        positionbaks.RemoveAt(positionbaks.Count - 1);
    }


    public void PostMoveMessage(Entity e, Position.Direction d, Entity.MoverType othertype, float delay)
    {
        bool again = true;
        while (again) // so nested calls don't prevent outer calls from messaging
        {
            // Any stops at the first entity returning true, so later entities are only reached on
            // further passes; the loop ends once a full pass returns false for all of them.
            again = entities.Any(ent => ent.PostMoveMessage(e, d, othertype, delay));
        }
    }

    /// <summary>
    /// Player() must be non-null here; the result is whether the player's TryMove succeeded.
    /// </summary>
    public bool DoInput(Position.Direction d)
    {
        // need to update entity buckets on all moves
        PreMoveCalcs();
        entities.ForEach(e => e.PreMove());
        Player p = Player();
        bool success = p.TryMove(d, Entity.MoverType.Keyboard, 0);
        PostMoveCalcs();
        return success;
    }

    public List<BeamDat> GetBeamsOverlapping(Position p)
    {
        return beams.Where(b => b.ContainsPos(p)).ToList();
    }

    public IEnumerable<BeamDat> GetBeamsPushing(Position p)
    {
        return beams.Where(b => b.owner.pos + b.length * b.dir.ToPosition() == p);
    }

    /// <summary>
    /// Each beam-pushable entity collects the beams ending on its cell or on the cell it faces and
    /// keeps those whose owner hasn't moved this tick. It is pushed only when all kept beams share
    /// one direction: beams Left and Right give a distinct count of 2, and no beams give 0, so in
    /// both cases nothing happens. Count is re-read on every pass.
    /// </summary>
    public bool AutomaticTick()
    {
        PreMoveCalcs();
        bool moved = false;

        for(int i=0; i<entities.Count; i++)
        {
            Entity e = entities[i];
            if (e.beampushes)
            {
                IEnumerable<BeamDat> pushbeams = GetBeamsPushing(e.pos);
                if (e.facing != Position.Direction.MAX)
                {
                    pushbeams = pushbeams.Concat(GetBeamsPushing(e.pos + e.facing));
                }
                // PreMoveCalcs reset lastmovedir to MAX, so a whale pushed earlier in this same
                // tick stops driving its beams.
                pushbeams = pushbeams.Where(b => (b.owner.lastmovedir == Position.Direction.MAX)); // no recursive pushing
                if (pushbeams.Select(b=>b.dir).Distinct().Count() == 1) //if more than one direction, nothing happens
                {
                    BeamDat b = pushbeams.First();
                    // PreMove runs on all entities before each separate push, not once per tick.
                    entities.ForEach(ent => ent.PreMove());
                    if (e.TryMove(b.dir, Entity.MoverType.Beam, 0f))
                    {
                        moved = true;
                    }
                }
            }
        }

        PostMoveCalcs();
        return moved;
    }


    public override bool Equals(object obj)
    {
        // Equality is element-wise over entities in order, using Entity's Equals; day and won are
        // not compared.
        return obj is GameState && this == (GameState)obj;
    }

    public override int GetHashCode()
    {
        int hash = 17;
            foreach (Entity e in entities)
            {
              // Folds entity hashes in list order: hash = hash × 29 + entity hash; an empty state
              // hashes to 17.
              hash = hash * 29 + e.GetHashCode();
            }
            return hash;
    }


    public void Write(Stream output)
    {
        BinaryWriter bw = new BinaryWriter(output);
        // No entity count is written; Read instead relies on reaching the end of the stream.
        bw.Write((Int16)version);
        bw.Write(day);
        entities.ForEach(e => e.Write(bw));
    }

    public static GameState Read(Stream input)
    {
        BinaryReader br = new BinaryReader(input);
        int ver = br.ReadInt16();
        GameState g = new GameState();
        if (ver > 2)
            g.day = br.ReadBoolean();
        else
            g.day = false;
        // PeekChar returns -1 at the end of the stream, which ends the entity loop.
        while (br.PeekChar() >= 0)
        {
            Entity e = Entity.Read(br, g, ver);
            g.entities.Add(e);
        }
        g.PostDeserialize();
        return g;
    }

    public GameState Clone()
    {
        GameState clone = new GameState();
        clone.day = day;
        foreach (Entity e in this.entities)
        {
            // Each entity is cloned against the new state, and the full rebuild then indexes the
            // copies.
            clone.entities.Add(e.Clone(clone));
        }
        clone.PostDeserialize();
        return clone;
    }


    public static bool operator ==(GameState x, GameState y)
    {
        // ReferenceEquals covers both-null and same-object; the casts to object below avoid
        // recursing into this operator.
        if (object.ReferenceEquals(x, y))
        {
            return true;
        }

        // If one is null, but not both, return false.
        if ((object)x == null || (object)y == null)
        {
            return false;
        }

        // Return true if the fields match:
        if (x == null && y == null) return true;
        return x.entities.SequenceEqual(y.entities);
    }
    public static bool operator !=(GameState x, GameState y)
    {
        return !(x==y);
    }

}
