/// <summary>
/// A screen view the game's states drive (a slot machine or a bonus).
/// </summary>
public interface IView
{
}
