/*
 * Test MonoBehaviour that creates the ApiManager singleton, registers session change handlers, and
 * fires API calls from immediate-mode GUI buttons. OnGUI picks a screen from two fields: a server
 * URL taken from OnChangeServerUrl, a loading flag around CallApi, or the idle buttons. A cache
 * test applies two nested dictionaries to MemoryKeyValueCache and logs the results.
 */
using UnityEngine;
using Telreto;
using Telreto.ObjectMapper;
using Telreto.ProjectD;
using Telreto.ProjectD.Framework.Api;
using System.Collections.Generic;

public class ApiTest : MonoBehaviour
{
	/// <summary>
	/// Set true just before CallApi and cleared by either of its callbacks or by Reset; while true
	/// and no URL is held, OnGUI shows "Loading...".
	/// </summary>
	private bool _urlLoading = false;
	private string _urlResult = string.Empty;

	// Use this for initialization
	void Start ()
	{
		BehaviourSingleton< ApiManager >.CreateInstance();
		// All three handlers use the "dummy" key: one has no number, the others use 1 and 100.
		ApiManager.RegisterToSession( OnChangeServerUrl, "dummy" );
		ApiManager.RegisterToSession( 1, On1, "dummy" );
		ApiManager.RegisterToSession( 100, On100, "dummy" );
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	void OnChangeServerUrl(Dictionary< string, object > previous, Dictionary< string, object > changed)
	{
		Debug.Log( "OnChangeServerUrl" );
		// The "as string" cast gives null for a non-string value, which OnGUI treats the same as
		// an empty result.
		if ( changed.ContainsKey( "server" ) ) {
			_urlResult = changed[ "server" ] as string;
		}		
	}
	
	void On1(Dictionary< string, object > previous, Dictionary< string, object > changed)
	{
		Debug.Log( "1" );
	}

	void On100(Dictionary< string, object > previous, Dictionary< string, object > changed)
	{
		Debug.Log( "100" );
	}

	void OnGUI()
	{
		// A held URL wins over the loading flag; Reset clears both and returns to the idle
		// buttons.
		if ( string.IsNullOrEmpty( _urlResult ) == false ) {
			GUI.TextArea(new Rect(10, 10, 200, 30), _urlResult);
			if ( GUI.Button( new Rect( 10, 50, 200, 30 ), "Reset" ) ) {
				_urlLoading = false;
				_urlResult = string.Empty;
			}
		} else {
			if ( _urlLoading ) {
				GUI.TextArea(new Rect(10, 10, 100, 90), "Loading...");

			} else {
				GUI.TextArea(new Rect( 10, 10, 200, 30 ), "press button");
				if ( GUI.Button( new Rect( 10, 50, 200, 30 ), "call api" ) ) {
					var data = new Dictionary< string, object>() {
					};
					_urlLoading = true;
					BehaviourSingleton<ApiManager>.Instance.CallApi( "dummy.dummy", data, mapData => {
						_urlLoading = false;
						Debug.Log( "success server.gateway" );
					}, ( code, msg, param ) => {
						Debug.Log( "Error" );
						_urlLoading = false;
					});      
				}
				if ( GUI.Button( new Rect( 10, 100, 200, 30 ), "call multi api" ) ) {
					var data = new Dictionary< string, object>() {
					};
					// Sends the same empty dictionary twice in one batch; unlike CallApi this
					// never sets _urlLoading.
					BehaviourSingleton<ApiManager>.Instance.BatchCallApi( "dummy.dummy", new List<object>() { data, data }, mapData => {
						_urlLoading = false;
						string str = JsonObjectMapper.Serialize( mapData );
						Debug.Log( str );
					}, ( code, msg, param ) => {
						_urlLoading = false;
					});      
				}           
			}
			// Sits outside the loading branch, so it shows whenever no URL is held, even while
			// loading.
			if ( GUI.Button( new Rect( 10, 200, 200, 30 ), "CacheTest" ) ) {
				_CacheUtilTest();           
			}

		}
	}

	bool _CacheUtilTest()
	{
		var cu = new MemoryKeyValueCache();
		cu.Register( 0, OnChangeServerUrl, "name" );
		cu.Register( 100, On100, "name" );
		cu.Register( 1, On1, "name" );

		Dictionary< string, object > testData = new Dictionary< string, object>() {
			{ "name", "user_name" },
			{ "class", "programmer" },
			{ "lv", 20 },
			{ "skills", new Dictionary< string, object>() {
				{ "obj-c", new Dictionary< string, object>() { { "lv", 5 }, { "exp", 10 }, { "max_exp", 100} } },
				{ "c", new Dictionary< string, object>() { { "lv", 50 }, { "exp", 100 }, { "max_exp", 100} } }
			}},
		};
		// testData is applied first; newData then nests "__update__" entries at the root, under
		// skills, and under obj-c.
		cu.Apply( testData );
	
		var newData = new Dictionary< string, object>() {
			{ "__update__", new Dictionary< string, object>() {
				{ "lv", 200 },
			}},
			{ "skills", new Dictionary< string, object>() {
				{ "__update__", new Dictionary< string, object>() {
					{ "python", new Dictionary< string, object>() { { "lv", 500 }, { "exp", 1000 }, { "max_exp", 1000} } },
				}},
				{ "obj-c", new Dictionary< string, object>() {
					{ "__update__", new Dictionary< string, object>() {
						{ "lv", 500 }
					}},
				}},
			}},
		};
		cu.Apply( newData );

		// testData is logged beside _GetCur() so the two can be compared after both Apply calls.
		string str = JsonObjectMapper.Serialize( testData );
		string str2 = JsonObjectMapper.Serialize( cu._GetCur() );
		string str3 = JsonObjectMapper.Serialize( newData );

		Debug.Log( str );
		Debug.Log( str2 );
		Debug.Log( str3 );

		return true;
	}

	[Mappable]
	public class MappaleApiData
	{
		[MappingField("rpc", MappingFieldOption.Optional)]
		public List<object> RPC = new List<object>();
	}
}
