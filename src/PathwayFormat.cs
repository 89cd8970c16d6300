/*
 * File formats for a pathway download; each name, lower-cased, becomes the fileType query value.
 */
namespace WikiPathways
{
  public enum PathwayFormat
  {
    Gpml = 0,
    Png = 1,
    Svg = 2,
    Pdf = 3,
    Txt = 4,
    Pwf = 5,
    Owl = 6
  }
}
