/*
 * Declares Format, a one-method contract mapping one string to another.
 */
namespace Cyotek.Web.BbCodeFormatter
{
  internal interface IHtmlFormatter
  {
    string Format(string data);
  }
}
