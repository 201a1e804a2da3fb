public struct EIN
{
}
