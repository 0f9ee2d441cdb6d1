/// <summary>
/// An object that stands for a unit when it is pointed at or clicked (a drone for its tower, a move
/// destination for its structure...).
/// </summary>
public interface IUnitProxy
{
    IUnit unit { get; }
}
