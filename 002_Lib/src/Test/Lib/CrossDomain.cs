using System;

namespace TestLib
{
    public class PrettyPrinter : MarshalByRefObject
    {
        public void Print(string text)
        {
            Console.WriteLine("--- {0} ---", text);
        }
    }

    public class PongResponder : MarshalByRefObject
    {
        public PongResponder() {}

        public string Pong()
        {
            return "pong";
        }
    }

    public class PingResponder : MarshalByRefObject
    {
        public PingResponder() {}

        public string Ping()
        {
            return "ping";
        }
    }
    
    public class BuggyBits : MarshalByRefObject
    {
        public BuggyBits() {}
        public void Crash() 
        {
            throw new NotImplementedException(); 
        }
    }
}
