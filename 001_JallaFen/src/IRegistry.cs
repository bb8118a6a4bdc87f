/*
 * Stores reference-type objects under string identifiers, with an overload that takes a
 * replace-if-exists flag, and looks them up by identifier, by type, or as all objects of a type;
 * entries are removed by object or by key, or cleared at once.
 */
using UnityEngine;

namespace JallaFen
{
    public interface IRegistry
    {
        void Register<T>( T obj, string identifier ) where T : class;
        void Register<T>( T obj, string identifier, bool replaceIfExist ) where T : class;

        object Resolve( string identifier );
        T Resolve<T>( string identifier ) where T : class;
        T Resolve<T>() where T : class;

        T[] ResolveAll<T>() where T : class;

        bool Remove( object obj );
        bool Remove( string key );

        void Clear();
    }
}
