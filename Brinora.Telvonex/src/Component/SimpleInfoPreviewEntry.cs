/*
 * Supplies fixed, bracketed placeholder rows for preview lists. Three shared static instances
 * carry the "show more", "no new items" and "loading" texts looked up by key. Each row shows its
 * text only through AdditionalInfoText, with empty images and no text lines.
 */
using System.Drawing;
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Component {

public class SimpleInfoPreviewEntry : IComponentPreviewEntry {
  public static readonly IComponentPreviewEntry MORE_ENTRY = new SimpleInfoPreviewEntry(StringResources.INST.Get("SHOW_MORE"));
  public static readonly IComponentPreviewEntry NO_MORE_ENTRY = new SimpleInfoPreviewEntry(StringResources.INST.Get("NO_NEW_ITEMS"));
  public static readonly IComponentPreviewEntry LOADING_ENTRY = new SimpleInfoPreviewEntry(StringResources.INST.Get("LOADING"));
  
  private string fText;
  
  public Image Icon {
    get { return AbstractImageResources.EMPTY_IMAGE; }
  }
  
  public Image SecondaryIcon {
    get { return AbstractImageResources.EMPTY_IMAGE; }
  }
  
  public int NumOfTextLines {
    get { return 0; }
  }
  
  public string AdditionalInfoText {
    get { return fText; }
  }
  
  public SimpleInfoPreviewEntry(string text) {
    // Brackets are added once here, so a looked-up text "Loading" is stored as "[Loading]".
    this.fText = "[" + text + "]"; 
  }
  
  /// <summary>
  /// Returns an empty string for any index, because NumOfTextLines is always zero.
  /// </summary>
  public string LineTextAt(int index) {
    return "";
  }
}
}
