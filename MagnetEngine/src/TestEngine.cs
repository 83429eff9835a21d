/*
 * Declares an abstract engine type that adds no members to AnalyzeEngineBase.
 */
namespace MagnetEngine
{
    public abstract class TestEngine : AnalyzeEngineBase
    {
    }
}
