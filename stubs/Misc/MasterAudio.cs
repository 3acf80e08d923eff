// Stand-in for DarkTonic.MasterAudio (audio library): the namespace only, as src imports it without using anything from it.
namespace DarkTonic.MasterAudio
{
    public class MasterAudio { }
}
