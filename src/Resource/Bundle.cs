using UnityEngine;
using Newtonsoft.Json;
using MessagePack;
using Fenratro.Resources;

using Debug = UnityEngine.Debug;

namespace Fenratro.Resource
{
}
