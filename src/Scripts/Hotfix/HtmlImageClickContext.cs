/*
 * Names the clicked image's position within its group of images.
 */
namespace Scripts.Hotfix
{
  public class HtmlImageClickContext
  {
    public int sourceIndex;
    public HtmlImageEx[] group;
  }
}
