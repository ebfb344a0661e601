/*
 * Defines the pluggable component contract: a component exposes an identifier, display name, icon
 * and status, fills preview entries, loads and finalizes, opens its main view or the view for a
 * chosen preview entry, and raises PreviewChanged. IComponentPreviewEntry supplies two icons, a
 * line count read by index through LineTextAt, and extra info text.
 */
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component
{
    /// <summary>
    /// With no explicit values, INACCESSIBLE is 0, LOADING 1, ATTENTION 2 and NORMAL 3.
    /// </summary>
    public enum ComponentStatus : byte
    {
        INACCESSIBLE,
        LOADING,
        ATTENTION,  // eg. update array and show icon shining under MoSpace
        NORMAL
    }

    public delegate void ComponentChangedHandler(IComponent component);
    public delegate void CurComponentChangedEventHandler(IComponent cur);

    public interface IComponent
    {
        event ComponentChangedHandler PreviewChanged;

        string Identifier { get; }
        
        string DisplayName { get; }

        System.Drawing.Image Icon { get; }
        
        ComponentStatus Status { get; }

        bool CanOpen { get; }
        
        void PopulatePreview(ComponentPreviewEntryList entries);

        void Load();

        void Finalize();

        void OpenMainView();

        void OpenViewForEntry(IComponentPreviewEntry entry);

    }

    public interface IComponentPreviewEntry
    {

        System.Drawing.Image Icon { get; }
        
        System.Drawing.Image SecondaryIcon { get; }
        
        int NumOfTextLines { get;}
        
        string LineTextAt(int index);
        
        string AdditionalInfoText { get; }

    }

}
