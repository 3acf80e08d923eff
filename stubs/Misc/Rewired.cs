// Stand-in for Rewired (input library): the namespace only, as src imports it without using anything from it.
namespace Rewired
{
    public static class ReInput { }
}
