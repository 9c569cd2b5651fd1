// Stand-in for PureMVC's PureMVC.Interfaces.INotification (no registry serves PureMVC for net10):
// the message that a facade hands to commands and to mediators that listed its name.
namespace PureMVC.Interfaces
{
    /// <summary>A named message with an optional body and type.</summary>
    public interface INotification
    {
        string Name { get; }

        object Body { get; set; }

        string Type { get; set; }

        string ToString();
    }
}
