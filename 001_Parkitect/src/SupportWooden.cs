public class SupportWooden : Support
{
}
