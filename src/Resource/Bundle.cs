using UnityEngine;
using Newtonsoft.Json;
using MessagePack;
using Fenratro.Resources;

using Debug = UnityEngine.Debug;
using Fenratro.Manager;

namespace Fenratro.Resource
{
}
