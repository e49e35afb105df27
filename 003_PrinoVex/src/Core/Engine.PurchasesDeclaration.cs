namespace PrinoVex.Core
{
    partial class Engine
    {
    }
}
