public interface ILightEffect
{
}
