/// <summary>
/// The hologram model shown beside an IHed message or a database panel (UIIHeadHolograms keeps
/// one model per value). Message is the default, shown for messages and for any value without a
/// model of its own; Database stands beside the database home panel, and the categories beside
/// their panels.
/// </summary>
public enum EIHedHologram
{
    Message,
    Database,
    Buildings,
    Towers,
    Enemies,
    Resources,
    Tutorial
}
