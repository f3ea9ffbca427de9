using System;
using System.Linq;

namespace Encore.DI
{
    public static class DIContext
    {
        // The object named is a new instance of the library's class of that name.
        public static object GetObject(string name)
        {
            return Activator.CreateInstance(typeof(DIContext).Assembly.GetTypes().Single(type => type.Name == name));
        }
    }
}
