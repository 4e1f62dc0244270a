/*
 * Scrolls the texture across the quad built by the base class by shifting all four UVs each frame,
 * pulling them back by whole units to keep them bounded, then drawing through the base Update.
 */
using UnityEngine;

public class Sprite3DSlideUV : Sprite3D
{
	public float uSpeed;
	public float vSpeed;
	
	// Update is called once per frame
	public override void Update()
	{
		Vector2[] uv = mesh.uv;

		float tmp;
		float limit;
		
		tmp = uSpeed*Time.deltaTime;
		if(tmp != 0)
		{
			// Near the upper bound the step drops by one whole unit, e.g. tileSize.x 1, step 0.1:
			// limit 1.9, so u 2.0 gets step -0.9 and becomes 1.1.
			limit = tileSize.x+1 - tmp;
			
			if(uv[0].x > limit || uv[1].x > limit || uv[2].x > limit || uv[3].x > limit)
			{
				tmp--;
			}
			else
			{
				limit = -tileSize.x-1 - tmp;
				
				if(uv[0].x < limit || uv[1].x < limit || uv[2].x < limit || uv[3].x < limit)
				{
					tmp++;
				}
			}
			
			uv[0].x += tmp;
			uv[1].x += tmp;
			uv[2].x += tmp;
			uv[3].x += tmp;
		}
		
		tmp = vSpeed*Time.deltaTime;
		if(tmp != 0)
		{
			limit = tileSize.y+1 - tmp;
			
			if(uv[0].y > limit || uv[1].y > limit || uv[2].y > limit || uv[3].y > limit)
			{
				tmp--;
			}
			else
			{
				limit = -tileSize.y-1 - tmp;
				
				if(uv[0].y < limit || uv[1].y < limit || uv[2].y < limit || uv[3].y < limit)
				{
					tmp++;
				}
			}
			
			uv[0].y += tmp;
			uv[1].y += tmp;
			uv[2].y += tmp;
			uv[3].y += tmp;
		}
		
		// Mesh.uv returns a copy, so the edits only take effect once assigned back.
		mesh.uv = uv;
		
		base.Update();
	}
}
