public interface IAttractionRider
{
}
