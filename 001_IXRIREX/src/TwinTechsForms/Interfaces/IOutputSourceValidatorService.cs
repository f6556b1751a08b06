/*
 * Contract with a single check, HasHeadPhones, that returns a bool.
 */
namespace IXRIREX
{
    public interface IOutputSourceValidatorService
    {
        bool HasHeadPhones();

    }
}
