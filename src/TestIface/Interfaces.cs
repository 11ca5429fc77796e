/*
 * Declares four single-method interfaces: Print takes text, Ping and Pong return strings.
 */
namespace TestIface
{
    public interface IPrettyPrinter
    {
        void Print(string text);
    }

    public interface IA
    {
        string Ping();
    }

    public interface IB
    {
        string Pong();
    }

    public interface IBuggyBits
    {
        void Crash();
    }
}
