using UnityEngine;

public class Utilites : MonoBehaviour 
{

    public static Transform FindBoneInTransform(Transform baseTransform, string boneName)
    {
        // Depth-first search; a direct child named boneName wins over deeper matches.
        foreach (Transform child in baseTransform)
        {
            if (boneName == child.name)
                return child;
            Transform retbone = FindBoneInTransform(child, boneName);
            if (retbone)
                return retbone;
        }
        return null;
    }

    /// <summary>
    /// contentId is not used; any call unlocks the same content.
    /// </summary>
    public static void UnlockBonusContent(string contentId)
    {
        GuiGameHud.instance.UnlockContent();
    }

    public static Vector2 GetRectCenter(Rect srcRect)
    {
        Vector2 res;
        res.x = (srcRect.xMin + srcRect.xMax) * 0.5f;
        res.y = (srcRect.yMin + srcRect.yMax) * 0.5f;
        return res;
    }

    /// <summary>
    /// Cross-fades to nextAni so that it lines up with the next sync point in prevAni's loop.
    /// </summary>
    public static void AnimSyncCrossFade(Animation ani, string prevAni, string nextAni, float[] syncPoints)
    {
        AnimationState prevAniState = ani[prevAni];
        AnimationState nextAniState = ani[nextAni];

        float crossFadeTime = 0.3f;
        float nextTime = 0f;
        float curTime = prevAniState.time;
        // Wraps a looped time into one cycle, e.g. time 5.5 with length 2 gives 1.5.
        if (curTime > prevAniState.length)
            curTime -= Mathf.FloorToInt(curTime / prevAniState.length) * prevAniState.length;
        for (int i = 0; i < syncPoints.Length; i++)
        {
            if (syncPoints[i] >= curTime)
            {
                // Fades until the next sync point, and the next clip starts that far before its
                // own loop end so both meet at the point.
                crossFadeTime = syncPoints[i] - curTime;
                nextTime = -crossFadeTime;
                break;
            }
        }
        // With no sync point ahead, the fade stays at 0.3 and starts at time zero; shorter fades
        // are raised to 0.1.
        if (crossFadeTime < 0.1f)
            crossFadeTime = 0.1f;
        // Wraps a negative start into the clip, e.g. -0.4 with length 1.2 gives 0.8.
        while (nextTime < 0f)
        {
            nextTime += nextAniState.length;
        }

        ani.CrossFade(nextAni, crossFadeTime);
        nextAniState.time = nextTime;
    }

}

// Base class for store in OrderListLoop
public class OrderListLoop
{
    private int listSize;   // list max size
    private SortableByInt[] list;   // list

    private int first;  // sorted first element in list
    private int quantity;  // sorted size in list

    private int curEnum;    // current enumeratoion element
    private int enumQuantity;   // enumerated quantity

    public OrderListLoop(int size)
    {
        listSize = size;
        list = new SortableByInt[size];
        first = 0;
        quantity = 0;        
        // EndEnum marks no enumeration running; enumQuantity at or above listSize means idle.
        EndEnum();
    }

    public int GetListQuantity()
    {
        return quantity;    
    }

    public SortableByInt GetFirstSortable()
    {
        if (quantity > 0)
        {
            return list[first];
        }
        return null;
    }

    public SortableByInt GetLastSortable()
    {
        if (quantity > 0)
        {
            // Index wraps around the ring, e.g. first 8, quantity 4, size 10 gives 1.
            int place = first + quantity - 1;
            if (place >= listSize)
                place -= listSize;

            return list[place];
        }
        return null;
    }

    // Insert nod and resort
    public void InsertNod(SortableByInt obj)
    {
        // Overflow drops the new object instead of growing or replacing.
        if (quantity >= listSize)
        {
            Debug.LogWarning("Warning! Sorted list (size=" + listSize + ") " + this + " is overflow on " + obj + " (order=" + obj.GetOrder() + ")");
            return;
        }


        int place;  // place for insert nod
        // Сортировка - согласно алгоритму бинарного поиска Кнута
        int idx1 = 0;
        int idx2 = quantity - 1;
        int objOrder = obj.GetOrder();
        // Binary search on logical positions; equal orders go right, so ties keep insertion order.
        while (idx1 < idx2-1)
        {

            int idx3 = (idx1 + idx2) / 2;
            if (GetOrderByIndex(idx3) - objOrder <= 0)
            {
                idx1 = idx3;
            }
            else
            {
                idx2 = idx3;
            }
        }

        // Вставить между idx1 и idx2

        // В нашей реализации по алгоритму первый элемент в зоне idx2 <- idx1 
        // Проверим выход за пределы зоны, чтоб отработать условия крайних случаев
        if (idx2 < 0 || GetOrderByIndex(idx2) - objOrder <= 0)
        {   // Вставить в idx2
            place = first + quantity;
            if (place >= listSize)
                place -= listSize;
        }
        else if (GetOrderByIndex(idx1) - objOrder > 0)
        {   // Вставить в idx1
            // An object smaller than every element is put before first by moving first back one.
            first--;
            if (first < 0)
                first = listSize - 1;
            place = first;
        }
        else
        {   // Вставить между idx1 и idx2         
            // Сдвинуть idx2..-1 на 1 вправо - +1 числа на переворот + check <0
            int freeSlot = first + quantity; if (freeSlot >= listSize) freeSlot -= listSize;

            place = idx2;

            int i;
            // Moves the tail one slot right, starting from the end, so elements are not
            // overwritten.
            for (i = idx2; i < quantity; i++)
            {                
                int idx = freeSlot - 1; if (idx < 0) idx = listSize - 1;

                list[freeSlot] = list[idx];

                freeSlot = idx;
            }            

            place = first + idx2;
            if (place >= listSize) place -= listSize;
        }


        list[place] = obj;

        quantity++;

        // If insert in enumeration, enum quantity
        if (enumQuantity < listSize)
        {
            place -= first;
            if (place < 0) place += listSize;

            int count = curEnum - first;
            if (count < 0) 
                count += listSize;

            if (place <= count)
            {
                // An insert before first moves no node, so the enumerated node stays where it is.
                if (place > 0)
                    curEnum++;
                if (curEnum >= listSize)
                    curEnum = 0;
                enumQuantity++;
            }
        }
    }

    public void ShiftNod()
    {
        if (quantity > 0)
        {
            first++;
            if (first >= listSize)
                first = 0;

            quantity--;

            // Keeps the enumeration count in line when the head is removed during an enumeration.
            if (enumQuantity < listSize)
                enumQuantity--;
        }
    }

    public void PopNod()
    {
        // Removes the last element only; the slot is not cleared.
        if (quantity > 0)
            quantity--;
    }

    // Скомпенсировать изменившийся весь order данного объекта
    public void OnChangeOrder(SortableByInt obj)
    {
        // Проверим, что элемент есть в нашем списке, и найдем его место        
        int place = first;
        int i;
        for (i = 0; i < quantity; i++)
        {
            if (list[place] == obj)
                break;

            place++;
            if (place >= listSize)
                place = 0;
        }
        if (i >= quantity) 
            return;
        
        // Сдвигать влево обменом, пока текущий объект имеет меньший order, чем у слева

        SortableByInt z;

        // Swaps to the left, then to the right, until order holds again; the list must be sorted
        // apart from this one object.
        while (place != first)
        {
            int left = place - 1;
            if (left < 0)
                left = listSize - 1;

            if (list[place].GetOrder() >= list[left].GetOrder())
                break;

            z = list[place];
            list[place] = list[left];
            list[left] = z;
            place = left;
        }

        // Сдвигать вправо обменом, пока текущий объект имеет больший order, чем у справа
        
        int end = first + quantity - 1;
        if (end >= listSize)
            end -= listSize;

        while (place != end)
        {
            int right = place + 1;
            if (right >= listSize)
                right -= listSize;

            if (list[place].GetOrder() <= list[right].GetOrder())
                break;

            z = list[place];
            list[place] = list[right];
            list[right] = z;

            // Компенсируем цикл, если нужно.
            if (enumQuantity < listSize && place == curEnum)
                curEnum--;

            place = right;
        }
        
    }

    public void ClearList()
    {
        quantity = 0;
    }

    // Перебор всех элементов в упорядоченном на момент старта порядке
    public void StartEnum()
    {
        curEnum = first;
        enumQuantity = 0;
    }
    public void EndEnum()
    {
        // Any value at or above listSize ends enumeration; 10000 assumes lists smaller than that.
        enumQuantity = 10000;
    }
    public void NextEnum()
    {
        enumQuantity++;
        curEnum++;
        if (curEnum >= listSize)
            curEnum = 0;
    }
    public bool IsHaveEnum()
    {
        return enumQuantity < quantity;
    }
    public SortableByInt GetEnum()
    {
        return list[curEnum];
    }

    /// <summary>
    /// n is a logical position from first, mapped onto the ring.
    /// </summary>
    private int GetOrderByIndex(int n)
    {
        n += first;
        if (n >= listSize)
            n -= listSize;

        return list[n].GetOrder();
    }

    // Печать всего списка
    public void DebugTrace()
    {
        Debug.Log(Time.time + "OrderList size=" + listSize + ", first=" + first + ", quantity=" + quantity);
        int cur = first;
        for (int i = 0; i < quantity; i++)
        {
            Debug.Log(i + " sortable = " + list[cur]);
            cur++;
            if (cur >= listSize)
                cur = 0;
            
        }
        Debug.Log("Current enum = " + curEnum + ", enum quantity=" + enumQuantity);
    }

}
