/*
 * Base web controller that uses reflection to map the second URL segment to a public method of the
 * concrete controller, caching each MethodInfo by name. The remaining segments are converted into
 * arguments. The first argument is always the parsed body dictionary, and later ones are converted
 * by their declared type.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using System;
using System.Reflection;
using Bend.Util;

[SingletonSet("web", "default")]
public class WebController
{
  Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
  Type thisType;

  public WebController()
  {
    thisType = this.GetType();
  }

  //Return success or fail messages
  public string invoke(HttpProcessor p, Dictionary<string, string> inputData, string[] parameters)
  {
    // A path with only a controller segment makes this index throw; WebAPI.call catches and logs
    // the exception.
    string methodName = parameters[1];
  
    // One slot is for the body dictionary plus one per segment after the method name. For example,
    // log/debug/5 gives 2 slots, matching debug(inputData, indexStart).
    object[] objParameters = new object[parameters.Length - 1];
    MethodInfo Method = null;
    if (methods.ContainsKey(methodName))
    {
          Method = methods[methodName];
    }
    else
    {
      Method = thisType.GetMethod(methodName);
      if (Method == null)
      {
          return JsonMapper.ToJson(new WebResult()
          {
            error = "Method not found."
          });
      }
      else
      {
        methods.Add(methodName, Method);
      }
    }

    ParameterInfo[] param = Method.GetParameters();
	// The argument count must match the method's parameter count exactly.
	if (objParameters.Length != param.Length) {
			return JsonMapper.ToJson (new WebResult () {
					error = "Not correct number of arguments."
			});
	}

	objParameters[0] = inputData;

	for (int i = 1; i < objParameters.Length; i++)
	{
		// Segment i+1 fills argument i. Only string and int parameters are filled; arguments of
		// any other type stay null.
		CustomDataType customDataType = CustomData.enumFromType(param[i].ParameterType);
		string thisParameter = parameters[i+1];

		switch (customDataType)
		{
			case CustomDataType.String:
				objParameters[i] = parameters[i+1];
				break;
			case CustomDataType.Int:
				int result = 0;
				// The error index counts URL arguments from 0, so a bad first argument reports
				// index 0.
				if (!int.TryParse(thisParameter, out result))
				{
					return JsonMapper.ToJson(new WebResult()
					{
						error = "Bad parameter entered at index: " + (i-1)
					});
				}
				objParameters[i] = result;
				break;
		}
	}
	// The target method must return a string, which becomes the response body.
	return (string)Method.Invoke(this, objParameters);
  }
}

public class WebEntityController : MonoBehaviour
{
  void Start()
	{
	}
	
	void Update()
	{
	}
}
