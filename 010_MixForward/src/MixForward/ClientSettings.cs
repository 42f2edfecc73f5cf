namespace MixForward
{
}
