// Stand-in for SimpleJSON's JSONNode: named as a field type only; no member is used.
namespace SimpleJSON
{
    public class JSONNode { }
}
