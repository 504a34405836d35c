/*
 * Content subclass adding no members; it behaves exactly as Content.
 */
namespace EvdaVo.Content
{
    public class ContentImage : Content
    {

    }
}
