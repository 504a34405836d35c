/*
 * Content subclass with no members of its own, so Content's behaviour applies unchanged.
 */
namespace EvdaVo.Content
{
    public class ContentVideo : Content
    {

    }
}
