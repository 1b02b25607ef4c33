// Stand-in for the host's translation library, which cannot be had here: it loads no
// dictionary and returns every text unchanged.
namespace sysproreportingservices
{
    public interface sysproreportingservices
    {
        void LoadTranslation(string Language);

        string Translate(string Text);
    }

    public class sysproreportingservicesClass : sysproreportingservices
    {
        public void LoadTranslation(string Language)
        {
        }

        public string Translate(string Text)
        {
            return Text;
        }
    }
}
