/*
 * Gives global access to an Autofac container through a replaceable factory delegate;
 * CurrentFactory must be set before Instance is read, and each read invokes the factory.
 */
using System;
using Autofac;

namespace CustomersCanvas.Core
{
    public static class Injector
    {
        public delegate IContainer Factory();

        public static Factory CurrentFactory;

        public static IContainer Instance
        {
            get
            {
                if (CurrentFactory == null)
                {
                    throw new InvalidOperationException("Injector is not initialzed!");
                }

                return CurrentFactory.Invoke();
            }
        }
    }
}
