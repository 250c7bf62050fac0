/*
 * Pairs a Function with a member name as one read-only value.
 */
namespace Draverix.DataAccess.SQLStatements.Queries
{
  public struct ScalarInfo
  {
    public readonly Function Function;
    public readonly string   MemberName;

    public ScalarInfo(Function function, string memberName)
    {
      this.Function   = function;
      this.MemberName = memberName;
    }
  }
}
