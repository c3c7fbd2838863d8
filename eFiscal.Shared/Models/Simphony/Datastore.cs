namespace eFiscal.Shared.Models.Simphony
{
    /// <summary>Simphony's enterprise Datastore (<see cref="SimphonyServerContext"/>), from which a closed check is fiscalized again.</summary>
    public class Datastore
    {
    }
}
