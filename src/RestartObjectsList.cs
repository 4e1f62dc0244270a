using UnityEngine;

/// <summary>
/// Класс для хранения списка декоративных объектов.
/// Эти объекты могут быть уничтожены при первом своём срабатывании, на них нельзя вернуться.
/// Они добавляются с помощью метода IncludeRestartObject в список,
/// и тот отображается на сцене в соответствии с сохранёнными значениями их триггеров.
/// Сюда могут быть добавлены только не удаляемые триггеры, реализующие метод RestartToX, компонента RestartObject.
/// </summary>
public class RestartObjectsList : MonoBehaviour
{
	private RestartObject rootRestartObject = null;
	private RestartObject lastRestartObject = null;
	public static RestartObjectsList instance = null;

	//============= Interface ===================================

	/// <summary>
	/// Добавляет декорацию в список.
	/// Она отображается на сцене в зависимости от состояния.
	/// </summary>
	/// <param name="obj">Объект RestartObject, который нужно добавить в список</param>
	public static void IncludeRestartObject(RestartObject obj)
	{
		// An object with a next link, or the tail itself, is already in the list; adding it again
		// would create a cycle.
		if(!obj.next && obj != instance.lastRestartObject){
			if(instance.rootRestartObject){
				// New entries are pushed onto the head, so the list is walked newest first.
				obj.SetNext(instance.rootRestartObject);
			}else{
				// First entry in an empty list is both head and tail.
				instance.lastRestartObject = obj;
			}
			instance.rootRestartObject = obj;
		}else{
			Debug.LogWarning(Time.time+": Restart objects "+obj+obj.transform.position+" already into restart list");
		}
	}

	/// <summary>
	/// Просматривает список, и включает декорации, которые ещё не спавнились,
	/// и отключает те, которые уже "появились" после заданной позиции по оси X.
	/// Сюда могут быть добавлены только не удаляемые триггеры, реализующие метод RestartToX, компонента RestartObject.
	/// </summary>
	/// <param name="x">Управляющий параметр - позиция по оси X</param>
	public static void ResetToX(float x)
	{
		RestartObject prevRestart = null;
		RestartObject curRestart = instance.rootRestartObject;
		
		while(curRestart != null){
			if(curRestart.RestartToX(x)){
				if(prevRestart){
					prevRestart.next = curRestart.next;
					curRestart.next = null;
					curRestart = prevRestart.next;
				}else{
					instance.rootRestartObject = curRestart.next;
					curRestart.next = null;
					curRestart = instance.rootRestartObject;
				}
			}else{
				prevRestart = curRestart;
				curRestart = curRestart.GetNext();
			}
		}
		
		// The last kept node becomes the tail; if everything was removed it is null and the list
		// is empty.
		instance.lastRestartObject = prevRestart;
	}

	//============= Behaviour ===================================

	private void Awake()
	{
		// Links from a previous scene are dropped here; objects still holding next would be
		// refused by IncludeRestartObject.
		instance = this;
		rootRestartObject = null;
		lastRestartObject = null;
	}
}
