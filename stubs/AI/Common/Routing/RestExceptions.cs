// Stand-in for the AI module's REST errors (namespace Cyrotor.AI.Common.Routing): a request the routes
// cannot read (400) or a path that leads to nothing (404).
using System;

namespace Cyrotor.AI.Common.Routing
{
    public class BadRequestException : Exception
    {
        public BadRequestException(string message) : base(message)
        {
        }
    }

    public class NotFoundException : Exception
    {
        public NotFoundException(string message) : base(message)
        {
        }
    }
}
