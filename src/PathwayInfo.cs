/*
 * Plain record filled from a pathway XML element; absent fields stay null and Revision stays 0.
 */
namespace WikiPathways
{
  public class PathwayInfo
  {
    public string Id { get; set; }
    public string Name { get; set; }
    public string Species { get; set; }
    public string Url { get; set; }
    public int Revision { get; set; }
  }
}
