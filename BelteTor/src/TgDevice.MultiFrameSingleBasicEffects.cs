/*
 * Builds per-tick LED frames for a device's lighting regions. SetMultiLedFrame is the entry point.
 * It looks up the region, waits for the boot animation and runs the profile's transition. It then
 * dispatches on the active effect index to a method that fills region.LedFramMatrix, and sends
 * that matrix to the HID device through SetHidLedFrame. Most effects keep their progress in
 * region.LedDynamic (timers, stages, per-LED params), so each region's calls must come in order
 * with each tick's interval. GetAreaReactiveIds finds grid neighbours and Calculate_rgb maps a
 * distance onto a three-segment colour wheel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace BelteTor
{
	public partial class TgDevice : TgDeviceBase
	{
		/// <summary>
		/// Number of calls after which SingleLedEffectStatic stops producing frames; the timer runs
		/// 0..40, so 41 calls fill the matrix.
		/// </summary>
		const int StaticTimerMax = 40;

		/// <summary>
		/// Breathing stage lengths, compared with LedTimer, which grows by the speed-scaled
		/// interval each call: 1500 for the dark wait and for the rise.
		/// </summary>
		const int StageOpacityUp = 1500;
		/// <summary>
		/// Length of the full-brightness hold between the rise and the fall.
		/// </summary>
		const int StageOpacityHold = 200;
		/// <summary>
		/// The fall ends when LedTimer reaches 1900, where the fall formula gives opacity 0.05;
		/// stage 4 then fades the rest.
		/// </summary>
		const int StageOpacityDown = 1900;

		/// <summary>
		/// 多区灯效-心跳
		/// </summary>
		public virtual bool MultiLedEffectHeartbeat(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			// Vx is the period, in calls, of the red pulse on the LoveIds LEDs. Vy is how many
			// calls pass between updates of the pulse and the running path.
			int Vx = 0;
			int Vy = 0;

			if (ledParam.Speed == (byte)LedEffectSpeed.Slow)   //slow
			{
				Vx = 70;
				Vy = 3;
			}
			else if (ledParam.Speed == (byte)LedEffectSpeed.Quick)  //quick
			{
				Vx = 30;
				Vy = 1;
			}
			else
			{
				Vx = 50;
				Vy = 2;
			}

			// Runs only while the timer is 0, so the LoveIds set and the RunIds path are built
			// once per effect start. Indexes are row-major (row * MatrixY + column) with row
			// createRow = MatrixX / 2, so the region needs rows createRow - 2 through createRow +
			// 2 and at least 14 columns for every index to stay inside LedHeartBeatParams.
			if (region.LedDynamic.LedTimer == 0)
			{
				region.LedDynamic.HeartBeatParam.LoveIds = LedLoveMatrix;

				region.LedDynamic.HeartBeatParam.RunIds =  new List<int>();

				int createRow = region.MatrixX / 2;

				for (int y = 0; y < region.MatrixY; y++)
				{

					if (y < 8)
					{
						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * createRow + y);

						if (y == 3)
						{
							region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (createRow - 1) + 4);
							region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (createRow + 1) + 5);
						}
					}
					if (y == 8)
					{
						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (createRow - 1) + y);

						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (createRow - 2) + y + 1);

						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (createRow - 2) + y + 2);

						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (createRow - 1) + y + 2);
					}
					if (y == 10)
					{
						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * createRow + y);

						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (createRow + 1) + y + 1);

						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (createRow + 2) + y + 1);

						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (createRow + 2) + y + 2);

						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (createRow + 1) + y + 3);
						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * createRow + y + 3);
						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (createRow - 1) + y + 3);
					}
					// Fills the rest of row createRow - 1 from column 14 to the last column; with
					// MatrixY of 14 or less nothing is added.
					if (y == 14)
					{
						for (int i = 0; i < region.MatrixY - 14; i++)
						{
							region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (createRow - 1) + 14 + i);
						}
					}


				}

			}
			region.LedDynamic.LedTimer++;

			if (region.LedDynamic.LedTimer % Vy == 0)
			{
				// Sawtooth offset for the red pulse. With Vx = 50: timer 10 gives opa 10 and R =
				// 255 - 10*255/50 = 204. Timer 40 gives opa -10 and R = 51. Timer 0 gives R = 255.
				// So R falls from 255 toward 5 over each period, then jumps back.
				int opa = (region.LedDynamic.LedTimer % Vx) < Vx / 2 ? (region.LedDynamic.LedTimer % Vx) : ((region.LedDynamic.LedTimer % Vx) - Vx);



				if (region.LedDynamic.LedTimer % Vy == 0)
				{
					region.LedDynamic.HeartBeatParam.Step++;

				}

				// Step advances once per update and wraps over the path, so each update lights the
				// next path LED.
				int step = region.LedDynamic.HeartBeatParam.Step % (region.LedDynamic.HeartBeatParam.RunIds.Count);
				if (step < region.LedDynamic.HeartBeatParam.RunIds.Count && region.LedDynamic.HeartBeatParam.Flag == 0)
				{
					// A lit path LED keeps Flag 1 for 10 updates; the countdown below clears it
					// back to black.
					region.LedDynamic.LedHeartBeatParams[region.LedDynamic.HeartBeatParam.RunIds[step]].Flag = 1;
					region.LedDynamic.LedHeartBeatParams[region.LedDynamic.HeartBeatParam.RunIds[step]].Step = 10;
					Color color = new Color();
					// Colour comes from step in bands of four, changing 63 per step. Step 2 gives
					// R 255, G 126, B 0; step 10 gives R 0, G 255, B 126.
					switch (step)
					{
						case var n when n < 5: // red - yellow
							color.R = 255;
							color.G = (byte)(63 * step);
							color.B = 0;
							break;
						case var n when n < 9: // yellow - green
							color.R = (byte)(255 - (step - 4) * 63);
							color.G = 255;
							color.B = 0;
							break;
						case var n when n < 13: // green - cyan
							color.R = 0;
							color.G = 255;
							color.B = (byte)(63 * (step - 8));
							break;
						case var n when n < 17: // cyan - blue
							color.R = 0;
							color.G = (byte)(63 * (step - 12));
							color.B = 255;
							break;
						case var n when n < 21: // blue - purple
							color.R = 255;
							color.G = 0;
							color.B = (byte)(255 - 63 * (step - 16));
							break;
						case var n when n < 25: // purple - red
							color.R = 255;
							color.G = (byte)(63 * step - VA1);
							color.B = 0;
							break;
						default: // red - purple
							color.R = 255;
							color.G = 0;
							color.B = (byte)(255 - 63 * (step - 16));
							break;
					}
					region.LedDynamic.LedHeartBeatParams[region.LedDynamic.HeartBeatParam.RunIds[step]].Colour = color;
				}


				if (region.LedDynamic.LedTimer % Vy == 0)
				{
					int cid = 0;
					// cid tracks the position of e in LedHeartBeatParams, so an entry is treated
					// as a LoveIds LED when its index appears in that list and it is not currently
					// lit by the path.
					foreach (var e in region.LedDynamic.LedHeartBeatParams)
					{
						foreach (int i in region.LedDynamic.HeartBeatParam.LoveIds)
						{
							if (cid == i && e.Flag == 0)
							{
								region.LedDynamic.LedHeartBeatParams[i].Colour.R = (byte)((opa >= 0) ? (255 - opa * 255 / Vx) : (0 - opa * 255 / Vx));
								region.LedDynamic.LedHeartBeatParams[i].Colour.G = region.LedDynamic.LedHeartBeatParams[i].Colour.B = 0;
							}

						}
						// Counts down the lit duration set at step time; reaching 0 clears the
						// flag and turns the LED off.
						if (e.Flag == 1)
						{
							e.Step--;
							if (e.Step == 0)
							{
								e.Flag = 0;
								e.Colour = Color.FromRgb(0, 0, 0);
							}
						}


						cid++;
					}
				}
			}

			// Copies the per-LED colours into the frame row-major: entry i * MatrixY + j goes to
			// row i, column j.
			for (int i = 0; i < region.MatrixX; i++)
			{
				for (int j = 0; j < region.MatrixY; j++)
				{
					region.LedFramMatrix[i, j] = region.LedDynamic.LedHeartBeatParams[i * region.MatrixY + j].Colour;
				}
			}

			return true;
		}


		/// <summary>
		/// Returns each id plus up to eight grid neighbours, with ids row-major and MatrixY columns
		/// per row. Edge checks keep neighbours inside the grid. Neighbours are not removed when
		/// already present, so adjacent ids give repeats. Example, MatrixX 3 and MatrixY 10, id 10
		/// (row 1, column 0): result is 10, 11, 0, 1, 20, 21.
		/// </summary>
		public List<int> GetAreaReactiveIds(TgLedRegion region, List<int> ids)
		{
			List<int> reactiveIds = new List<int>();
			for (int i = 0; i < ids.Count; i++)
			{
				reactiveIds.Add(ids[i]);
				if (ids[i] % (region.MatrixY) != 0)  //左侧
				{
					reactiveIds.Add(ids[i] - 1);
				}
				if ((ids[i] + 1) % (region.MatrixY) != 0) //右侧
				{
					reactiveIds.Add(ids[i] + 1);
				}

				if ((ids[i] / (region.MatrixY)) > 0)
				{
					reactiveIds.Add(ids[i] - (region.MatrixY));

					if (ids[i] % (region.MatrixY) != 0)  //左侧
					{
						reactiveIds.Add(ids[i] - (region.MatrixY) - 1);
					}
					if ((ids[i] + 1) % (region.MatrixY) != 0) //右侧
					{
						reactiveIds.Add(ids[i] - (region.MatrixY) + 1);
					}
				}
				if ((ids[i] / (region.MatrixY)) < region.MatrixX - 1)
				{
					reactiveIds.Add(ids[i] + (region.MatrixY));
					if (ids[i] % (region.MatrixY) != 0)  //左侧
					{
						reactiveIds.Add(ids[i] + (region.MatrixY) - 1);
					}
					if ((ids[i] + 1) % (region.MatrixY) != 0) //右侧
					{
						reactiveIds.Add(ids[i] + (region.MatrixY) + 1);
					}
				}

			}

			return reactiveIds;
		}



		/// <summary>
		/// Maps |x| onto red→green for 0..total, green→blue for total..2*total and blue→red for
		/// 2*total..3*total. Example, total 100 and x 150: G = 255 - 50*255/100 = 128, B = 127.
		/// Beyond 3*total the default Color (all channels 0, alpha included) is returned. A total
		/// of 0 throws DivideByZeroException from integer division.
		/// </summary>
		public Color Calculate_rgb(int total, int x)
		{
			x = Math.Abs(x);
			Color color = new Color();
			if (x <= total)
			{
				color.R = (byte)(255 - ((x) * 255 / (total)));
				color.G = (byte)(((x) * 255 / (total)));
				color.B = 0;
			}
			else if (x <= total * 2)
			{
				color.R = 0;
				color.G = (byte)(255 - ((x - (total)) * 255 / (total)));
				color.B = (byte)(((x - (total)) * 255 / (total)));
			}
			else if (x <= total * 3)
			{
				color.R = (byte)(((x - 2 * (total)) * 255 / (total)));
				color.G = 0;
				color.B = (byte)(255 - ((x - 2 * (total)) * 255 / (total)));

			}

			return color;
		}







		/// <summary>
		/// 多区灯效
		/// </summary>
		public bool SetMultiLedFrame(DeviceBase device, int regionSortId, int interval, object obj)
		{
			// The region is picked by sort index from the ILed region list, and the same index
			// selects the profile's LED parameters below.
			var thisTg = this as ILed;
			var region = thisTg.RegionList[regionSortId];
			// For devices implementing INewLedAlgorithm, region 4 returns true at once, so no
			// frame is computed or sent here.
			if ((device is INewLedAlgorithm) && (region.LedId == 4))
			{
				return true;
			}

			// Until the boot animation wait reports done, its result is returned and no effect
			// runs.
			bool result = LedInterface.WaitforBootAnimation(thisTg, interval);
			if (!result)
			{
				return result;
			}

			ProfileLedParam ledParam = CurrentProfile.LedParams[regionSortId];
			if (ledParam == null)
			{
				return false;
			}
			// Effects run only after the transition succeeds. Its true result is the default for
			// any case below that does not assign result, so those cases still send the matrix as
			// it was left.
			result = LedEffectTransition(device, region, ledParam);
			if (!result)
			{
				return result;
			}
				
			switch ((LedEffectIndex)ledParam.ActiveEffect)
			{
				case LedEffectIndex.Off:
					result = LedEffectOff(region);
					break;
				case LedEffectIndex.Static:
					result = MultiLedEffectStatic(device, region, ledParam);
					break;
				case LedEffectIndex.Breathing:
					result = MultiLedEffectBreathing(device, region, ledParam, interval);
					break;
				case LedEffectIndex.Neon:
					result = MultiLedEffectNeon(device, region, ledParam, interval);
					break;
				case LedEffectIndex.Reactive:
					// Reactive and running-light effects pick the keyboard or mouse variant by
					// DevType; other device types keep the transition's result.
					if (DevType == DeviceType.Keyboard)
					{
						result = MultiLedEffectKeyboardReactive(device, region, ledParam);
					}
					else if (DevType == DeviceType.Mouse)
					{
						result = MultiLedEffectMouseReactive(device, region, ledParam);
					}
					break;
				case LedEffectIndex.Wave:
					result = MultiLedEffectWave(device, region, ledParam, interval);
					break;
				case LedEffectIndex.Raindrop:
					result = MultiLedEffectRaindrop(device, region, ledParam);
					break;
				case LedEffectIndex.RunnningLight:
					if (DevType == DeviceType.Keyboard)
					{
						result = MultiLedEffectKeyboardRunningLight(device, region, ledParam, interval);
					}
					else if (DevType == DeviceType.Mouse)
					{
						result = MultiLedEffectMouseRunningLight(device, region, ledParam, interval);
					}
					break;
				case LedEffectIndex.Diffusion:
					result = MultiLedEffectDiffusion(device, region, ledParam, interval);
					break;
				case LedEffectIndex.Starlit:
					result = MultiLedEffectStarlit(device, region, ledParam);
					break;
				case LedEffectIndex.CustomFrame1:
				case LedEffectIndex.CustomFrame2:
				case LedEffectIndex.CustomFrame3:
				case LedEffectIndex.CustomFrame4:
				case LedEffectIndex.CustomFrame5:
					result = MultiLedEffectCustom(device, region, ledParam, CurrentProfile.ProfileId);
					break;
				case LedEffectIndex.Lap:
					result = MultiLedEffectLap(device, region, ledParam, interval);
					break;
				case LedEffectIndex.RainbowW:
					result = MultiLedEffectRainbowW(device, region, ledParam, interval);
					break;
				case LedEffectIndex.LightWave:
					result = MultiLedEffectLightWave(device, region, ledParam, interval);
					break;
				case LedEffectIndex.SteadyStream:
					result = MultiLedEffectSteadyStream(device, region, ledParam, interval);
					break;
				case LedEffectIndex.AreaReactive:
				case LedEffectIndex.SwAreaReactive:
					result = MultiLedEffectAreaReactive(device, region, ledParam, interval);
					break;
				case LedEffectIndex.LineReactive:
					result = MultiLedEffectLineFinger(device, region, ledParam, interval);
					break;
				case LedEffectIndex.Waterfall:
					result = MultiLedEffectWaterfall(device, region, ledParam, interval);
					break;
				case LedEffectIndex.Scanning:
					result = MultiLedEffectScan(device, region, ledParam, interval);
					break;
				case LedEffectIndex.Heartbeat:
				case LedEffectIndex.SwHeartbeat:
					result = MultiLedEffectHeartbeat(device, region, ledParam, interval);
					break;
				case LedEffectIndex.Fluxay:
				case LedEffectIndex.SwFluxay:
					result = MultiLedEffectFluxay(device, region, ledParam, interval);
					break;
				case LedEffectIndex.HeartBreath:   
					result = MultiLedEffectEmoji(device, region, ledParam, interval,0);
					break;
				case LedEffectIndex.MoonBreath:
					result = MultiLedEffectEmoji(device, region, ledParam, interval,2);
					break;
				case LedEffectIndex.StarBreath:
					result = MultiLedEffectEmoji(device, region, ledParam, interval,1); 
					break;
				case LedEffectIndex.SwAudioVisualizer:
					// The audio visualizer has separate renderers for region 1 and region 4; other
					// regions keep the transition's result.
					if (region.LedId == 1)
					{
						result = MultiLedEffectAudioVisualizer(device, region, ledParam, interval, obj);
					}
					else if (region.LedId == 4)
					{
						result = MultiLedEffectAudioVisualizer_Side(device, region, ledParam, interval, obj);
					}
					break;
				case LedEffectIndex.SwEnvironment:
					result = MultiLedEffectEnvironment(device, region, ledParam, interval, obj); 
					break;
				case LedEffectIndex.SwWaterfall:
					result = MultiLedEffectSwWaterfall(device, region, ledParam, interval);
					break;
				case LedEffectIndex.SwRainScene:
					result = MultiLedEffectRainScene(device, region, ledParam);
					break;
				case LedEffectIndex.SwScanning:
					result = MultiLedEffectScan(device, region, ledParam, interval);
					break;
				case LedEffectIndex.SwCartoon:
					result = MultiLedEffectCartoon(device, region, ledParam, interval);
					break;
				case LedEffectIndex.SwCollision:
					result = MultiLedEffectCollision(device, region, ledParam, interval);
					break;
				case LedEffectIndex.SwFireworks:
					result = MultiLedEffectFireworks(device, region, ledParam, interval);
					break;
				case LedEffectIndex.SwSingleLightUp:
					result = MultiLedEffectSingleLightUp(device, region, ledParam);
					break;
				case LedEffectIndex.SwLineReactive:
					result = MultiLedEffectLineFinger(device, region, ledParam, interval);
					break;
				case LedEffectIndex.SwSnake:
					result = MultiLedEffectSnake(device, region, ledParam, interval);
					break;
				case LedEffectIndex.SwAudioBloom:
					(device as TgKeyboard).middleKeypositions = (device as TgKeyboard).GetMiddleKeyRowColumn((device as TgKeyboard).MatrixIds, (device as TgKeyboard).MiddleKeyCode);
					result = MultiLedEffectAudioBloom(device, region, ledParam, interval, obj);
					break;
				case LedEffectIndex.SwAudioRisingGlow:
					result = MultiLedEffectAudioRisingGlow(device, region, ledParam, interval, obj);
					break;
				case LedEffectIndex.SwAudioSiege:
					(device as TgKeyboard).middleKeypositions = (device as TgKeyboard).GetMiddleKeyRowColumn((device as TgKeyboard).MatrixIds, (device as TgKeyboard).MiddleKeyCode);
					(device as TgKeyboard).GetFirstLastKeyRowColumn((device as TgKeyboard).MatrixIds, (device as TgKeyboard).FirstColumnKeys, (device as TgKeyboard).LastColumnKeys);
					result = MultiLedEffectAudioSiege(device, region, ledParam, interval, obj);
					break;
				case LedEffectIndex.SwAudioFieldExpand:
					(device as TgKeyboard).middleKeypositions = (device as TgKeyboard).GetMiddleKeyRowColumn((device as TgKeyboard).MatrixIds, (device as TgKeyboard).MiddleKeyCode);
					result = MultiLedEffectAudioFieldExpand(device, region, ledParam, interval, obj);
					break;
				case LedEffectIndex.SWAudioDiffusion:
					result = MultiLedEffectAudioDiffusion(device, region, ledParam, interval, obj);
					break;
				case LedEffectIndex.Gather:
					break;
				case LedEffectIndex.Ripple:
					break;
				case LedEffectIndex.Heatup:
					break;
				case LedEffectIndex.StreamingFrame:
					break;
				case LedEffectIndex.StartUp:
					break;
				case LedEffectIndex.SwFlowersBloom:
					break;
				case LedEffectIndex.SwVortex:
					break;
				case LedEffectIndex.SwWindowShades:
					break;
				case LedEffectIndex.SwFluctuate:
					break;
				case LedEffectIndex.SwRainbow:
					break;
				case LedEffectIndex.GamingGather:
					break;
				default:
					break;
			}
			// A frame goes to the device only when the effect reported success, so an effect
			// returning false skips this tick's send.
			if (result)
			{
				result = SetHidLedFrame(region.LedId, region.LedFramMatrix, region.MatrixX, region.MatrixY);
			}

			return result;
		}

		/// <summary>
		/// Virtual so a subclass can change how a finished frame reaches the hardware; here it
		/// forwards to HidDevice.SetLedFrame.
		/// </summary>
		public virtual bool SetHidLedFrame(byte regionId, Color[,] matrix, byte mX, byte mY)
		{
			return HidDevice.SetLedFrame(regionId, matrix, mX, mY);
		}



		#region
		/// <summary>
		/// 单灯效-全亮
		/// </summary>
		public virtual bool SingleLedEffectStatic(DeviceBase device, TgLedRegion region)
		{
			// Fills every LED with the static colour while the timer is 0..40. It returns true
			// only after calls that bring the timer to 10, 20, 30 or 40, so the frame is resent
			// four times and then no more.
			bool result = false;
			if (region.LedDynamic.LedTimer <= StaticTimerMax)
			{
				for (int i = 0; i < region.MatrixX; i++)
				{
					for (int j = 0; j < region.MatrixY; j++)
					{
						region.LedFramMatrix[i, j] = region.LedDynamic.StaticParam.Colour;
					}
				}
				region.LedDynamic.LedTimer++;
				if (region.LedDynamic.LedTimer % 10 == 0)
				{
					result = true;
				}
				
			}
			return result;
		}

		/// <summary>
		/// 单灯效-呼吸
		/// </summary>
		public virtual bool SingleLedEffectBreathing(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			//按速度调节频率
			if (ledParam.Speed == (byte)LedEffectSpeed.Slow)   //slow
			{
				// Slow adds two thirds of the interval and quick adds one and a half times it.
				// With interval 30, the timer grows by 20, 30 or 45 per call.
				region.LedDynamic.LedTimer += (int)(interval * 2 / 3d);
			}
			else if (ledParam.Speed == (byte)LedEffectSpeed.Quick)  //quick
			{
				region.LedDynamic.LedTimer += (int)(interval * 3 / 2d);
			}
			else
			{
				region.LedDynamic.LedTimer += interval;
			}


			// Stage cycle: 0 waits dark, 1 rises linearly to 1, 2 holds, 3 falls, and 4 fades by
			// 0.01 per call until opacity reaches 0, then returns to stage 0. Each stage change
			// resets the timer so the next stage measures from zero.
			if (region.LedDynamic.BreathingParam.Stage == 0)
			{
				if (region.LedDynamic.LedTimer >= StageOpacityUp)
				{
					region.LedDynamic.LedTimer = 0;
					region.LedDynamic.BreathingParam.Stage = 1;
				}
			}
			else if (region.LedDynamic.BreathingParam.Stage == 1)
			{
				region.LedDynamic.BreathingParam.Opacity = region.LedDynamic.LedTimer / (double)StageOpacityUp;
				if (region.LedDynamic.LedTimer >= StageOpacityUp)
				{
					region.LedDynamic.LedTimer = 0;
					region.LedDynamic.BreathingParam.Stage = 2;
					region.LedDynamic.BreathingParam.Opacity = 1;
				}
			}
			else if (region.LedDynamic.BreathingParam.Stage == 2)
			{
				if (region.LedDynamic.LedTimer >= StageOpacityHold)
				{
					region.LedDynamic.LedTimer = 0;
					region.LedDynamic.BreathingParam.Stage = 3;
				}
			}
			else if (region.LedDynamic.BreathingParam.Stage == 3)
			{
				// Falls from 1 at timer 0 to 0.05 at timer 1900; stage 4 then needs about five
				// calls to reach 0.
				region.LedDynamic.BreathingParam.Opacity = (2000 - region.LedDynamic.LedTimer) / 2000d;
				if (region.LedDynamic.LedTimer >= StageOpacityDown)
				{
					region.LedDynamic.LedTimer = 0;
					region.LedDynamic.BreathingParam.Stage = 4;
				}
			}
			else if (region.LedDynamic.BreathingParam.Stage == 4)
			{
				region.LedDynamic.BreathingParam.Opacity -= 0.01;
				if (region.LedDynamic.BreathingParam.Opacity <= 0)
				{
					region.LedDynamic.LedTimer = 0;
					region.LedDynamic.BreathingParam.Stage = 0;
					region.LedDynamic.BreathingParam.Opacity = 0;
				}
			}
			for (int i = 0; i < region.MatrixX; i++)
			{
				for (int j = 0; j < region.MatrixY; j++)
				{
					// All three channels take the breathing colour's red value scaled by opacity,
					// so the output is grey at that brightness.
					region.LedFramMatrix[i, j].G = region.LedFramMatrix[i, j].B = region.LedFramMatrix[i, j].R = (byte)(region.LedDynamic.BreathingParam.Colour.R * (float)region.LedDynamic.BreathingParam.Opacity);
				}
			}
			return true;
		}

		/// <summary>
		/// 单灯效-霓虹
		/// </summary>
		public virtual bool SingleLedEffectNeon(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			// Draws nothing and always returns false.
			return false;
		}

		/// <summary>
		/// 单灯效-按键灯光
		/// </summary>
		public virtual bool SingleLedEffectKeyboardReactive(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
		{
			// Fade step per call: with 0.05, a fully lit key takes 20 calls to go dark.
			double Vx = 0;
			if (ledParam.Speed == (byte)LedEffectSpeed.Slow)   //slow
			{
				Vx = 0.025;
			}
			else if (ledParam.Speed == (byte)LedEffectSpeed.Quick)  //quick
			{
				Vx = 0.07;
			}
			else
			{
				Vx = 0.05;
			}

			bool result = false;

			int i = 0;
			// Per-LED state machine on Step: -1 and below -1 are skipped, 0 snaps to full opacity,
			// 1 rises and holds at 1, 2 fades by Vx, and 3 forces 0 and parks at -2. The move from
			// 1 to 2 is not made here. The pixel is drawn before the state update, so each frame
			// shows the opacity set on the previous call.
			foreach (var e in region.LedDynamic.ReactiveParams)
			{
				if (e.Step == -1)
				{

				}
				else
				{
					if (e.Step < -1)
					{
						i++;
						continue;
					}
					result = true;
					// The list index is row-major: row = i / MatrixY and column = i % MatrixY.
					int y = i / region.MatrixY;
					int x = i % region.MatrixY;
					region.LedFramMatrix[y, x].R = (byte)(e.Colour.R * (float)e.Opacity);
					region.LedFramMatrix[y, x].G = (byte)(e.Colour.G * (float)e.Opacity);
					region.LedFramMatrix[y, x].B = (byte)(e.Colour.B * (float)e.Opacity);
					if (e.Step == 0)
					{
						e.Opacity = 1;
						e.Step = 1;
					}
					else if (e.Step == 1)
					{
						e.Opacity += 0.5;
						if (e.Opacity >= 1)
						{
							e.Opacity = 1;
						}
					}
					else if (e.Step == 2)
					{
						e.Opacity -= Vx;
						if (e.Opacity <= 0)
						{
							e.Opacity = 0;
							e.Step = 3;
						}
					}
					else if (e.Step == 3)
					{
						e.Opacity = 0;
						e.Step = -2;
					}
				}
				i++;
			}
			// Returns false when no LED was active, so the caller can skip sending an unchanged
			// frame.
			if (!result)
			{
				return result;
			}
			return true;
		}

		/// <summary>
		/// 单灯效-鼠标灯光
		/// </summary>
		public virtual bool SingleLedEffectMouseReactive(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
		{
			double Vx = 0;
			if (ledParam.Speed == (byte)LedEffectSpeed.Slow)   //slow
			{
				Vx = 0.025;
			}
			else if (ledParam.Speed == (byte)LedEffectSpeed.Quick)  //quick
			{
				Vx = 0.07;
			}
			else
			{
				Vx = 0.05;
			}

			bool result = false;

			// Only the first reactive param is used; its colour and opacity fill the whole matrix,
			// with the same step states as the keyboard variant.
			var reactiveParam = region.LedDynamic.ReactiveParams[0];
			if (reactiveParam.Step > -1)   //全屏输出
			{
				result = true;
				int x = region.MatrixX;
				int y = region.MatrixY;
				for (int i = 0; i < x; i++)
				{
					for (int j = 0; j < y; j++)
					{
						region.LedFramMatrix[i, j].R = (byte)(reactiveParam.Colour.R * (float)reactiveParam.Opacity);
						region.LedFramMatrix[i, j].G = (byte)(reactiveParam.Colour.G * (float)reactiveParam.Opacity);
						region.LedFramMatrix[i, j].B = (byte)(reactiveParam.Colour.B * (float)reactiveParam.Opacity);
					}
				}
				if (reactiveParam.Step == 0)
				{
					reactiveParam.Opacity = 1;
					reactiveParam.Step = 1;
				}
				else if (reactiveParam.Step == 1)
				{
					reactiveParam.Opacity += 0.5;
					if (reactiveParam.Opacity >= 1)
					{
						reactiveParam.Opacity = 1;
					}
				}
				else if (reactiveParam.Step == 2)
				{
					reactiveParam.Opacity -= Vx;
					if (reactiveParam.Opacity <= 0)
					{
						reactiveParam.Opacity = 0;
						reactiveParam.Step = 3;
					}
				}
				else if (reactiveParam.Step == 3)
				{
					reactiveParam.Opacity = 0;
					reactiveParam.Step = -2;
				}

			}
			if (!result)
			{
				return result;
			}

			return true;

		}

		/// <summary>
		/// 单灯效-波浪
		/// </summary>
		public virtual bool SingleLedEffectWave(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			var thisTg = this as ILedTg;

			int intervalSpeed;
			if (ledParam.Speed == (byte)LedEffectSpeed.Slow)   //slow
			{
				// Quick doubles the interval (interval * 4 / 2); slow uses two thirds of it.
				intervalSpeed = (int)(interval * 2 / 3d);
			}
			else if (ledParam.Speed == (byte)LedEffectSpeed.Quick)  //quick
			{
				intervalSpeed = (int)(interval * 4 / 2d);
			}
			else
			{
				intervalSpeed = interval;
			}

			region.LedDynamic.WaveParam.Flag += intervalSpeed;

			// ledParam.Flag 0 or 1 selects direction 0 of the gradient; any other value selects
			// direction 1.
			if (ledParam.Flag == 1 || ledParam.Flag == 0)
			{
				LedInterface.GetGradientSingle(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, 0, ref region.LedDynamic.WaveParam.Idx, ref region.LedDynamic.WaveParam.WaveColors,thisTg.WaveLevelList[region.ID]);   //左往右颜色渐变
			}
			else
			{
				LedInterface.GetGradientSingle(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, 1, ref region.LedDynamic.WaveParam.Idx, ref region.LedDynamic.WaveParam.WaveColors, thisTg.WaveLevelList[region.ID]);   //右往左颜色渐变
			}



			// WaveColors is indexed by column, so every row of a column gets the same colour.
			for (int i = 0; i < region.MatrixY; i++)
			{
				for (int j = 0; j < region.MatrixX; j++)
				{
					region.LedFramMatrix[j, i] = region.LedDynamic.WaveParam.WaveColors[i];
				}
			}

			return true;
		}

		/// <summary>
		/// 单灯效-雨滴
		/// </summary>
		public virtual bool SingleLedEffectRaindrop(DeviceBase device, TgLedRegion region)
		{
			var thisTg = this as ILedTg;

			int raindropId = 0;

			// ledColors is built fresh each tick, row-major, and copied into the frame below.
			Color[] ledColors = new Color[(region.MatrixX) * (region.MatrixY)];

			// Advances the drops already running, using raindrop state shared across calls and
			// this region's colour table.
			LedInterface.RaindropRun(ref s_randropInfo, ref ledColors, thisTg.RaindropColorTabel[region.ID], region.MatrixX, region.MatrixY, ref s_raindropTempId);

			// Each param not at -1 marks a pending drop at its row-major position. The drop starts
			// there and the param goes back to -1, so each request fires once.
			foreach (var e in region.LedDynamic.RaindropParams)
			{
				if (e.Step == -1)
				{

				}
				else
				{
					int y = raindropId / region.MatrixY;
					int x = raindropId % region.MatrixY;
					// The colour id is seeded from the shared last id and written back after the
					// trigger, so successive drops continue the colour sequence.
					e.ColorId = s_raindropTempId;
					LedInterface.RaindropTrigger(ref s_randropInfo, ref ledColors, thisTg.RaindropColorTabel[region.ID], y, x, region.MatrixX, region.MatrixY, ref e.ColorId);
					s_raindropTempId = e.ColorId;
					e.Step = -1;
				}
				raindropId++;
			}


			for (int i = 0; i < region.MatrixX; i++)
			{
				for (int j = 0; j < region.MatrixY; j++)
				{
					region.LedFramMatrix[i, j] = ledColors[i * region.MatrixY + j];
				}
			}

			return true;
		}

		/// <summary>
		/// 单灯效-流光按键
		/// </summary>
		public virtual bool SingleLedEffectKeyboardRunningLight(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			// Resets the trail head on the first call only; the increment moves the timer off 0 so
			// this does not repeat.
			if (region.LedDynamic.LedTimer == 0)
			{
				region.LedDynamic.RuninglightParam.FirstId = 0;
				region.LedDynamic.LedTimer++;
			}
			int Vx = 0;
			if (ledParam.Speed == (byte)LedEffectSpeed.Slow)   //slow
			{
				Vx = 80;
			}
			else if (ledParam.Speed == (byte)LedEffectSpeed.Quick)  //quick
			{
				Vx = 40;
			}
			else
			{
				Vx = 60;
			}

			// Flag accumulates elapsed interval and a step happens once it reaches Vx. With
			// interval 30 and Vx 60, the first call returns false and the second steps, after
			// which the loop brings Flag from 60 to 0.
			region.LedDynamic.RuninglightParam.Flag += interval;

			if (region.LedDynamic.RuninglightParam.Flag < Vx)
			{
				return false;
			}
			// Subtracts Vx until Flag drops below the interval.
			while (region.LedDynamic.RuninglightParam.Flag >= interval)
			{
				region.LedDynamic.RuninglightParam.Flag -= Vx;
			}
			// Slot i of the trail holds the LED position that is i steps behind the head in the
			// Ids order. Once the head passes the last LED, slots clamp to the last entry of Ids.
			int[] RuninglightIDs = new int[region.LedDynamic.RuninglightParam.Count];
			for (int i = 0; i < region.LedDynamic.RuninglightParam.Count; i++)
			{
				if (region.LedDynamic.RuninglightParam.FirstId - i >= region.MatrixX * region.MatrixY)
				{
					RuninglightIDs[i] = region.LedDynamic.RuninglightParam.Ids[(region.MatrixX * region.MatrixY) - 1];
				}
				else if (region.LedDynamic.RuninglightParam.FirstId - i >= 0)
				{
					RuninglightIDs[i] = region.LedDynamic.RuninglightParam.Ids[region.LedDynamic.RuninglightParam.FirstId - i];
				}
			}
			/*   region.LedDynamic.RuninglightParam.FirstId是否变化 ：变化是因为新生成了首位灯包含的shinning,首位灯的首位id增加1;
			 * shinningid的数组长度不变；数组中shingningid组成的数组s所在的位置减少1 
			 * */
			int Id = 0;
			for (int i = 0; i < region.MatrixX; i++)
			{
				for (int j = 0; j < region.MatrixY; j++)
				{
					// Id is the physical LED position. Ids maps trail order to positions, and
					// IndexOf returns the first slot naming this position.
					int idx = Array.IndexOf(RuninglightIDs, Id);
					if (idx >= 0)
					{

						// Brightness falls by a tenth per slot behind the head. With R 200, the
						// head (idx 0) gives 220 and idx 5 gives 120. With R 240, the head gives
						// 264, which the clamp limits to 255.
						int bright = (int)((region.LedDynamic.RuninglightParam.Colour.R * (11 - idx)) / 10f);   //描述第一位led在单次执行的代码亮度
						byte clampedBright = (byte)(bright > 255 ? 255 : bright);  //3方程测试亮度开多倍亮度溢出会导致图像变黑
						region.LedFramMatrix[i, j].R = region.LedFramMatrix[i, j].G = region.LedFramMatrix[i, j].B = clampedBright;  //按键发光条带的第一个led的id根据速度添加
					}
					else
					{
						region.LedFramMatrix[i, j] = Color.FromRgb(0, 0, 0);
					}

					Id++;
				}
			}
			// The head keeps moving for Count steps past the last LED so the tail runs off before
			// wrapping to 0.
			region.LedDynamic.RuninglightParam.FirstId++;
			if (region.LedDynamic.RuninglightParam.FirstId >= region.MatrixX * region.MatrixY + region.LedDynamic.RuninglightParam.Count)
			{
				region.LedDynamic.RuninglightParam.FirstId = 0;
			}
			return true;
		}

		/// <summary>
		/// 单灯效-流光鼠标
		/// </summary>
		public virtual bool SingleLedEffectMouseRunningLight(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			int Vx = 0;
			if (ledParam.Speed == (byte)LedEffectSpeed.Slow)   //slow
			{
				Vx = 80;
			}
			else if (ledParam.Speed == (byte)LedEffectSpeed.Quick)  //quick
			{
				Vx = 40;
			}
			else
			{
				Vx = 60;
			}
			// Same accumulate-and-step timing as the keyboard running light, kept in LedTimer
			// instead of RuninglightParam.Flag.
			region.LedDynamic.LedTimer += interval;
			if (region.LedDynamic.LedTimer < Vx)
			{
				return false;
			}
			while (region.LedDynamic.LedTimer >= interval)
			{
				region.LedDynamic.LedTimer -= Vx;
			}
			for (int i = 0; i < region.MatrixX; i++)
			{
				for (int j = 0; j < region.MatrixY; j++)
				{
					// One column, FirstId, is lit in every row; all other LEDs are black.
					if (region.LedDynamic.RuninglightParam.FirstId == j)
					{
						region.LedFramMatrix[i, j] = region.LedDynamic.RuninglightParam.Colour;
					}
					else
					{
						region.LedFramMatrix[i, j] = Color.FromRgb(0, 0, 0);
					}
				}
			}
			// Count acts as the direction: 0 moves right and 1 moves left.
			if (region.LedDynamic.RuninglightParam.Count == 0)
			{
				region.LedDynamic.RuninglightParam.FirstId++;
			}
			else
			{
				region.LedDynamic.RuninglightParam.FirstId--;
			}

			// Bounces at the ends. With MatrixY 5, FirstId reaching 5 is set back to 4 and
			// direction flips, so the end column is drawn on two consecutive steps, as is column
			// 0.
			if (region.LedDynamic.RuninglightParam.FirstId >= region.MatrixY)
			{
				region.LedDynamic.RuninglightParam.FirstId = region.MatrixY - 1;
				region.LedDynamic.RuninglightParam.Count = 1;
			}
			else if (region.LedDynamic.RuninglightParam.FirstId < 0)
			{
				region.LedDynamic.RuninglightParam.FirstId = 0;
				region.LedDynamic.RuninglightParam.Count = 0;
			}

			return true;
		}

		/// <summary>
		/// 单灯效-扩散
		/// </summary>
		public virtual bool SingleLedEffectDiffusion(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{

			var thisTg = this as ILedTg;

			// The base colour comes from this region's entry in the device's LED colour list.
			Color color = thisTg.LedColor[region.ID];


			Color[] matrixColour = new Color[(region.MatrixX) * (region.MatrixY)];

			// The last argument is true when ledParam.Flag is above 1. matrixColour is filled
			// row-major and copied into the frame.
			LedInterface.DiffusionRun(ref region.LedDynamic.DiffusionParam.Offset, ref matrixColour, color, region.MatrixX, region.MatrixY, ref region.LedDynamic.DiffusionParam.Flag, ref region.LedDynamic.DiffusionParam.ColorId, ledParam.Flag > 1);

			for (int i = 0; i < region.MatrixX; i++)
			{
				for (int j = 0; j < region.MatrixY; j++)
				{
					region.LedFramMatrix[i, j] = matrixColour[i * region.MatrixY + j];
				}
			}
			return true;
		}


		#endregion
	}
}
