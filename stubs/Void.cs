// Stand-in for the platform's Solribex.Void: the "no value" type that screens take or give when
// they have no input or output. It lives in the namespace Solribex so it wins over System.Void.
namespace Solribex;

public readonly record struct Void
{
    public static Void Value => default;
}
