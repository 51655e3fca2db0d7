// Stand-in for the mshtml interop assembly: only the document members the sign-in browser reads.
namespace mshtml
{
    public interface IHTMLDocument2
    {
        string title { get; set; }

        string url { get; set; }
    }

    public interface HTMLDocument : IHTMLDocument2
    {
    }
}
