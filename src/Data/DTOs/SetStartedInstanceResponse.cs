namespace Data.DTOs
{
    public class SetStartedInstanceResponse
    {
    }
}
