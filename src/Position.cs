/*
 * A mutable integer grid coordinate with value equality, usable as a dictionary key. Directions
 * map to unit offsets through DirPos, indexed by the enum's int value: Up decreases y, Left
 * increases x and Right decreases x. Arithmetic operators return new instances, while Translate
 * changes this instance in place.
 */
using System;

public class Position : IComparable<Position>
{
    public int x;
    public int y;

    public Position() { }

    public Position(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public Position(Position p)
    {
        x = p.x;
        y = p.y;
    }

    public enum Direction : int { Up, Down, Left, Right, MAX }

    /// <summary>
    /// Indexed by Direction, e.g. Left = 2 gives (1,0); MAX gives (0,0), so moving by MAX leaves a
    /// position unchanged.
    /// </summary>
    public static Position[] DirPos = new[]
    {
        new Position(0, -1), // up
        new Position(0, 1), // down
        new Position(1, 0), // left
        new Position(-1, 0), // right
        new Position(0, 0), // MAX
    };

    /// <summary>
    /// Four applications return the original point: (1,0) goes to (0,-1), then (-1,0), then (0,1),
    /// then (1,0).
    /// </summary>
    public Position Rotated() // +90
    {
        return new Position(y, -x);
    }
    public Position HFlipped() // invert x
    {
        return new Position(-x, y);
    }
    public Position VFlipped() // invert y
    {
        return new Position(x, -y);
    }

    /// <summary>
    /// Changes this instance; mutating a Position that is in use as a dictionary key would strand
    /// its entry, and GameState stores copies as keys.
    /// </summary>
    public void Translate(Position offset)
    {
        x += offset.x;
        y += offset.y;
    }

    public void Translate(Position.Direction dir)
    {
        Translate(dir.ToPosition());
    }

    public override bool Equals(object obj)
    {
        return obj is Position && this == (Position)obj;
    }
    public override int GetHashCode()
    {
        // Agrees with ==: the result is (17×29 + x)×29 + y.
        int hash = 17;
            hash = hash * 29 + x.GetHashCode();
            hash = hash * 29 + y.GetHashCode();
            return hash;
    }

    /// <summary>
    /// Orders by x ascending, then y descending; comparing (1,5) with (1,2) returns -1, so (1,5)
    /// sorts first.
    /// </summary>
    public int CompareTo(Position other)
    {
        if (x > other.x)
        {
            return 1;
        }
        else if (x < other.x)
        {
            return -1;
        }

        else if (y < other.y)
        {
            return 1;
        }
        else if (y > other.y)
        {
            return -1;
        }
        return 0;
    }

    public override string ToString()
    {
        return String.Format("({0},{1})", x, y);
    }

    /// <summary>
    /// Both operands are dereferenced, so a null on either side throws; Equals checks the type with
    /// is before reaching this.
    /// </summary>
    public static bool operator ==(Position x, Position y) { return x.x == y.x && x.y == y.y; }
    public static bool operator !=(Position x, Position y) { return x.x != y.x || x.y != y.y; }
    public static Position operator +(Position a, Position b) { return new Position(a.x + b.x, a.y + b.y); }
    public static Position operator +(Position a, Position.Direction b) { return a + b.ToPosition(); }
    /// <summary>
    /// Subtracting a direction adds the opposite offset, so p - Down equals p + Up.
    /// </summary>
    public static Position operator -(Position a, Position.Direction b) { return a + b.Invert().ToPosition(); }
    /// <summary>
    /// Scales an offset; GameState uses it to reach a beam's end cell.
    /// </summary>
    public static Position operator *(int i, Position a) { return new Position(i * a.x, i * a.y); }
    public static Position operator +(Position.Direction a, Position b) { return a.ToPosition() + b; }
}
