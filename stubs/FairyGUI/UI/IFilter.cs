// Stand-in for FairyGUI's IFilter (the UI library is not here): a colour or blur filter of an object.
namespace FairyGUI
{
    public interface IFilter
    {

        void Dispose();

        void Update();
    }
}
