using SimpleJSON;using System.Collections;using System.Collections.Generic;using UnityEngine;using UnityEngine.Networking;namespace Dorlenia.HTTP{ }
