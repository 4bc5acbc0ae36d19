namespace Solriren.Web;

public class Program
{
    public static void Main(string[] args)
    {
    }
}
