// Stand-in for the program's hidden-string table: it decodes nothing and returns a token naming the id.
namespace App.Properties
{
    static class StringTable
    {
        public static string Get(int id)
        {
            return "{" + id + "}";
        }
    }
}
