public class DummyAttractionRider
{
}
