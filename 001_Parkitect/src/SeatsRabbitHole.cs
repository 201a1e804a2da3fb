public class SeatsRabbitHole : Seats
{
}
