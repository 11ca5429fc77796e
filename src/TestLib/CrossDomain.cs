/*
 * Small services deriving from MarshalByRefObject, so another application domain can call them
 * through proxies via their TestIface interfaces: one prints framed text, two return fixed
 * strings, one throws.
 */
using System;
using TestIface;

namespace TestLib
{
    public class PrettyPrinter : MarshalByRefObject, IPrettyPrinter
    {
        public void Print(string text)
        {
            Console.WriteLine("--- {0} ---", text);
        }
    }

    public class PongResponder : MarshalByRefObject, IB
    {
        public PongResponder() {}

        public string Pong()
        {
            return "pong";
        }
    }

    public class PingResponder : MarshalByRefObject, IA
    {
        public PingResponder() {}

        public string Ping()
        {
            return "ping";
        }
    }
    
    public class BuggyBits : MarshalByRefObject, IBuggyBits
    {
        public BuggyBits() {}
        public void Crash() 
        {
            // Every call throws, so a remote caller gets the exception from its proxy call.
            throw new NotImplementedException(); 
        }
    }
}
