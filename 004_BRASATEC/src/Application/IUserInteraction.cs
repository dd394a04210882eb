namespace BRASATEC.Application
{
    /// <summary>
    /// Lets an operation reach the user of the application that started it.
    /// </summary>
    public interface IUserInteraction
    {
    }
}
