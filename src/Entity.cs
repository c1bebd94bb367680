/*
 * Base for every board piece: it builds per-type flags from class attributes, moves pieces on the
 * grid through push chains, and reads and writes them in level files. A move starts in TryMove,
 * which snapshots positions and broadcasts a pre-move message so pieces ahead can be pushed first.
 * It then checks CanMove and either translates the piece and its sister and broadcasts a post-move
 * message for beam reactions, or restores the snapshot. Equality, hashing and ordering use only
 * type and position.
 */
using UnityEngine;
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;

public abstract class Entity : IComparable<Entity> {
    public enum MoverType {
        Keyboard,
        Block,
        Player,
        Wall,
        Whale,
        Beam,
        StaticWhale
    }

    /// <summary>
    /// Indexed by (int)MoverType, so the entries must follow the enum's order.
    /// </summary>
    public static float[] MoverRadius = {
        1.0f, // Keyboard
        0.6f, // Block
        0.5f, // Player
        1.0f, // Wall
        0.8f, // Whale
        0.1f, // Beam
    };

    public MoverType movertype;
    public Position pos;
    public GameState gamestate;
    public Position.Direction facing;
    /// <summary>
    /// MAX means the piece has not moved this turn. Translate sets it, and CanMove refuses a second
    /// move while it is set.
    /// </summary>
    public Position.Direction lastmovedir = Position.Direction.MAX;

    public SoundPlayer.SoundType movesoundtype;

    public bool beamsource;

    public float animdelay;
    public Vector3 worldpos;
    public float animradius;

    public bool upper;

    // Query exclusively via static Type
    public bool blockslight;
    public bool agent;
    public bool movementbarrier;
    public bool beampushes;
    public bool pushesbeam;

    public int drawcolorindex;

    public float height;
    public float radius;

    /// <summary>
    /// Cache of attribute lookups keyed by runtime type, then attribute type, shared by all
    /// instances.
    /// </summary>
    static Dictionary<Type, Dictionary<Type, bool>> has = new Dictionary<Type, Dictionary<Type, bool>>();

    /// <summary>
    /// An entity's index in this list is its type byte in saved levels, so this order fixes the
    /// file format; Read builds the type found at that index.
    /// </summary>
    static List<Type> ents = new List<Type> {
        { typeof(Block) },
        { typeof(Player) },
        { typeof(Wall) },
        { typeof(Whale) },
        { typeof(StartTile) },
        { typeof(EndTile) },
        { typeof(StaticWhale) }
    };

    #region Constructors / Destructors
    protected Entity(Position pos, Position.Direction facing, GameState gamestate) {
        // InitParams uses GetType(), so the subclass's attributes apply even though this runs in
        // the base constructor.
        InitParams();
        this.pos = pos;
        this.facing = facing;
        this.gamestate = gamestate;
    }

    public abstract Entity Clone(GameState gs);
    #endregion

    #region Movement
    public bool CanMove(Position.Direction d, int depth = 0) {
        Position target = pos + d;
        List<Entity> here = gamestate.At(target);

        bool solidhere = here.Any(e => e.movementbarrier);

        if (lastmovedir != Position.Direction.MAX)
            return false;

        // A beam-pushed piece may not move against a beam: if any beam pushing or overlapping its
        // cell runs opposite to d, the move fails.
        bool beampushingandfacingme = beampushes && gamestate.GetBeamsPushing(pos).Concat(gamestate.GetBeamsOverlapping(pos)).Select(b => b.dir).Contains(d.Invert());

        bool sistercanmove = true;
        // A sideways move of a linked pair also needs the sister to be free, and depth stops the
        // sister from checking back here. Moves along facing skip this check.
        if (facing != Position.Direction.MAX && !facing.ParallelTo(d) && depth == 0) {
            Entity sister = Sister();
            if (sister == null) {
                Debug.LogError(GetType());
            }
            else
                sistercanmove = sister.CanMove(d, depth+1);
        }

        return !solidhere && !beampushingandfacingme && sistercanmove;
    }

    /// <summary>
    /// Delay until the mover's edge meets the other's. Block into block: 1 - 0.3 - 0.3 = 0.4, times
    /// TurnLength 0.13 gives 0.052. Keyboard and beam moves start at once.
    /// </summary>
    public static float TimeToCollision(MoverType a, MoverType b) {
        if (a == MoverType.Keyboard || a == MoverType.Beam)
            return 0;

        float aradius = MoverRadius[(int)a];
        float bradius = MoverRadius[(int)b];

        // Example with different types: Player into Whale gives 1 − 0.25 − 0.4 = 0.35 before
        // scaling.
        float distance = 1.0f - aradius/2 - bradius/2;

        return distance * Level.TurnLength;
    }

    public virtual bool TryMove(Position.Direction d, MoverType othertype, float delay) {
        // Since we allow multiple moves per loop iteration, we need to conserve the positions of the stage so that
        // we don't enter a bad state, e.g. from a block moving twice.

        gamestate.BackupPositions();

        float finaldelay = delay + Entity.TimeToCollision(othertype, movertype);

        // A block pushed by a block in the direction opposite its facing is being pushed from pos
        // + facing, which is its own sister, so the pair moves with no added gap.
        if (GetType() == typeof(Block) && othertype == MoverType.Block) {
            if (HasSister()) {
                if (d == facing.Invert())
                    finaldelay = delay;
            }
        }

        // Pre-move messages go first so that pieces in the target cell, and in front of the
        // sister, can move out before CanMove checks.
        gamestate.BroadcastMessage(this, d, movertype, finaldelay);

        if (HasSister() && !facing.ParallelTo(d)) {
            gamestate.BroadcastMessage(Sister(), d, movertype, finaldelay);
        }

        if (CanMove(d)) {
            gamestate.DiscardPositions();

            if (HasSister() && !facing.ParallelTo(d)) {
                Entity sister = Sister();
                sister.Translate(d, finaldelay);
            }

            Translate(d, finaldelay);

            gamestate.PostMoveMessage(this, d, movertype, finaldelay);

            return true;
        }

        gamestate.RestorePositions();

        return false;
    }

    public bool HasSister() {
        // facing doubles as the link to a paired piece of the same type; MAX, or no such piece
        // there, means none.
        return !(facing == Position.Direction.MAX) && Sister() != null;
    }

    public Entity Sister() {
        // Null if no same-type piece is at pos + facing.
        return gamestate.At(pos + facing).FirstOrDefault(e => e.GetType() == GetType());
    }

    /// <summary>
    /// A negative delay moves the piece with no animation or sound. Otherwise the turn length
    /// stretches to the longest delay seen.
    /// </summary>
    public void Translate(Position.Direction d, float animdelay) {
        lastmovedir = d;
        if (animdelay >= 0) {
            this.animdelay = animdelay;
            if (animdelay > Level.ThisTurnLength)
                Level.ThisTurnLength = animdelay;

            SoundPlayer.PlaySound(movesoundtype, animdelay);
        }

        // The piece is removed before pos changes and re-added afterwards, so cell lookups through
        // At find it at the new cell.
        gamestate.RemoveEntity(this, true);

        pos.Translate(d);

        gamestate.AddEntity(this, true);
    }
    #endregion Movement

    #region Messaging
    public virtual void PreMove() { }
    public virtual void PreMoveMessage(Entity e, Position.Direction d, MoverType othertype, float delay) { }

    public virtual bool PostMoveMessage(Entity e, Position.Direction d, MoverType othertype, float delay) {
        return false;
    }
    #endregion Messaging

    #region Utility
    void InitParams() {
        blockslight = Has<BlocksLightAttribute>();
        agent = Has<AgentAttribute>();
        movementbarrier = Has<MovementBarrierAttribute>();
        beampushes = Has<BeamPushesAttribute>();
        pushesbeam = Has<PushesBeamAttribute>();
        height = FloatParam<HeightAttribute>();
        radius = FloatParam<RadiusAttribute>();
    }

    /// <summary>
    /// A missing attribute yields 0; for example, a type with no Height gets height 0.
    /// </summary>
    float FloatParam<T>() where T : FloatAttribute {
        T param = Attribute.GetCustomAttribute(GetType(), typeof(T), false) as T;

        if (param == null) {
            return 0;
        }
        else {
            return param.param;
        }
    }

    bool _Has<T>() {
        return Attribute.IsDefined(GetType(), typeof(T), false);
    }

    /// <summary>
    /// Reflection runs once per type and attribute, and later calls read the cache.
    /// </summary>
    bool Has<T>() {
        Type type = GetType();

        if (!has.ContainsKey(type)) {
            has.Add(type, new Dictionary<Type, bool>());
        }

        Dictionary<Type, bool> ourdict = has[type];

        if (!ourdict.ContainsKey(typeof(T))) {
            ourdict.Add(typeof(T), _Has<T>());
        }

        return ourdict[typeof(T)];
    }

    /// <summary>
    /// Two entities are equal when type and position match, even if they are different objects.
    /// GetHashCode uses the same two fields.
    /// </summary>
    public override bool Equals(object obj) {
        return obj is Entity && this == (Entity)obj;
    }

    public override int GetHashCode() {
        int hash = 17;
        hash = hash * 29 + pos.GetHashCode();
        hash = hash * 29 + GetType().GetHashCode();
        return hash;
    }

    /// <summary>
    /// Sorts by class name first, then position, so all Blocks come before all Players.
    /// </summary>
    public int CompareTo(Entity other) {
        int c = GetType().Name.CompareTo(other.GetType().Name);

        if (c != 0)
            return c;

        return pos.CompareTo(other.pos);
    }

    public override string ToString() {
        return string.Format("({0},{1},{2})", GetType(), pos.x, pos.y);
    }
    #endregion

    #region Serialization
    static int usr(int a, int shift) {return (int)((uint)a >> shift);}
    static long usr(long a, int shift) {return (long)((ulong)a >> shift);}

    /// <summary>
    /// Layout is a type-index byte, then x and y through Utility.EncodeInt32, then facing as a
    /// byte.
    /// </summary>
    public void Write(BinaryWriter bw) {
        bw.Write((byte)ents.IndexOf(GetType()));
        Utility.EncodeInt32(bw, pos.x);
        Utility.EncodeInt32(bw, pos.y);
        bw.Write((byte)facing);
    }

    public static Entity Read(BinaryReader br, GameState gs, int version) {
        int type = br.ReadByte();

        int x, y;
        // Versions below 4 store coordinates as two 16-bit ints. Version 1 and older have no
        // facing byte, so facing becomes MAX and the piece has no sister.
        if (version < 4) {
            x = br.ReadInt16();
            y = br.ReadInt16();
        } else {
            x = Utility.DecodeInt32(br);
            y = Utility.DecodeInt32(br);
        }

        Position.Direction facing;

        if (version > 1)
            facing = (Position.Direction) br.ReadByte();
        else
            facing = Position.Direction.MAX;

        Position pos = new Position(x, y);

        Type makeType = ents[type];
        // Each type in ents needs a public (Position, Direction, GameState) constructor, which is
        // found here by reflection.
        ConstructorInfo constructor = makeType.GetConstructor(new Type[] {
            typeof(Position),
            typeof(Position.Direction),
            typeof(GameState)
        });

        Entity entity = (Entity)constructor.Invoke(new object[] { pos, facing, gs });

        return entity;
    }
    #endregion

    #region Operators
    /// <summary>
    /// ReferenceEquals runs first so that two nulls compare equal, and the casts to object avoid
    /// recursing into this operator.
    /// </summary>
    public static bool operator == (Entity a, Entity b) {
        if (Object.ReferenceEquals(a, b))
            return true;

        if (((object) a == null) || ((object) b == null))
            return false;

        return (a.pos == b.pos) && (a.GetType() == b.GetType());
    }

    public static bool operator != (Entity x, Entity y) {
        return !(x == y);
    }
    #endregion
}
