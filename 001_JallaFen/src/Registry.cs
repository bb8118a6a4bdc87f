/*
 * Stores objects under string identifiers and indexes them by the type they were registered as.
 * Four maps are kept in step: id to object, id to type, object to id, and type to a list of
 * objects. Registering with an id already in use either is skipped or first removes the old entry.
 * Objects resolve by id, by id checked against the exact registered type, or by type, where the
 * first non-null entry in registration order wins.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace JallaFen
{
	public class Registry : IRegistry {
			
			private Dictionary<Type, List<object>> _typeToObjectList = new Dictionary<Type, List<object>>();
			private Dictionary<string, object> _idToObject = new Dictionary<string, object>();
			private Dictionary<string, Type> _idToType = new Dictionary<string, Type>();	
			private Dictionary<object, string> _objectToId = new Dictionary<object, string>();
			
			#region Register
			
			public void Register<T>(T obj, string identifier) where T : class
			{
				Type t = typeof (T);
				Register (t, obj, identifier, false);
			}

			public void Register<T>(T obj, string identifier, bool replaceIfExist) where T : class
			{
				Type t = typeof (T);
				Register (t, obj, identifier, replaceIfExist);
			}
		
			private void Register(Type t, object obj, string identifier, bool replaceIfExist)
			{
				if (t == null || obj == null || string.IsNullOrEmpty (identifier))
				{
					return;
				}
				
				// With replaceIfExist false, the existing entry stays and the new object is
				// dropped without notice.
				if (_idToObject.ContainsKey (identifier) 
					&& _idToObject [identifier] != null) 
				{
					if(replaceIfExist)
					{
						Remove (identifier);
					}
					else
					{
						return;
					}
				}
				
				_idToObject[identifier] = obj;
				// Registering one object under a second id repoints this reverse map to the newest
				// id.
				_objectToId[obj] = identifier;
				_idToType[identifier] = t;
				
				if(_typeToObjectList.ContainsKey (t))
				{
					_typeToObjectList [t].Add (obj);
				}
				else
				{
					_typeToObjectList [t] = new List<object>() {obj};
				}
				
			}
		
			#endregion
			
			#region Resolve
				
			public object Resolve(string identifier)
			{
				object res;
				_idToObject.TryGetValue (identifier, out res);
				return res;
			}

			public T Resolve<T>(string identifier) where T: class
			{
				Type t = typeof (T);
					// The registered type must match T exactly, so a registration made under a
					// subtype or an interface yields null.
					if(_idToObject.ContainsKey (identifier)
						&& _idToType.ContainsKey (identifier)
						&& _idToType [identifier] == t)
					{
						return (T)_idToObject [identifier];
					}
					else
					{
						return null;
					}
			}
			
			public T Resolve<T>() where T : class
			{
				Type t = typeof (T);
				if(_typeToObjectList.ContainsKey (t))
				{
					return _typeToObjectList[t].FirstOrDefault (e => e != null) as T;
				}
				else
				{
					return null;
				}
			}
			
			public T[] ResolveAll<T>() where T : class
			{
				Type t = typeof (T);
				if(_typeToObjectList.ContainsKey (t))
				{
					// Every entry in this list was registered as T, so the cast succeeds.
					return _typeToObjectList[t].Cast<T>().ToArray();
				}
				else
				{
					return new T[0];
				}
			}


			#endregion
			
			
			public bool Remove(object obj)
			{
				if(_objectToId.ContainsKey (obj)) 
				{
					// The id comes from the reverse map, so for an object held under two ids only
					// the one it points to is removed here.
					var id = _objectToId[obj];
					var type = _idToType [id];
					_typeToObjectList[type].Remove (obj);
					_objectToId.Remove (obj);
					_idToObject.Remove (id);
					_idToType.Remove (id);
					return true;
				}
				return false;
			}
			
			public bool Remove(string key)
			{
				// Resolves the identifier to its object, then removes by object; the reverse map is
				// pointed at this identifier first, so an object held under two ids loses this one.
				if (_idToObject.ContainsKey (key)) _objectToId[_idToObject[key]] = key;
				return _idToObject.ContainsKey (key) && Remove(_idToObject[key]);
			}
			
			public void Clear()
			{
				_typeToObjectList.Clear();
				_idToObject.Clear ();
				_idToType.Clear ();
				_objectToId.Clear ();
			}
		
		}
}
