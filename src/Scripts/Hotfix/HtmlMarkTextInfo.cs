/*
 * Records a text range and the mark ids attached to it.
 */
using System.Collections.Generic;

namespace Scripts.Hotfix
{
  public class HtmlMarkTextInfo
  {
    public int start;
    public int count;
    public List<string> markIds = new List<string>();
  }
}
