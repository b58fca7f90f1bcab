/*
 * Advances one animation tick of a single LED effect for one region of a mouse, keyboard or mouse
 * pad and writes the result into region.LedFramMatrix, indexed [row, column] with MatrixX rows and
 * MatrixY columns. Every method keeps its progress (timers, star lists, scan positions, firework
 * and collision state) on region.LedDynamic, so it has to be called again each tick for the same
 * region to animate. Several methods let LedInterface fill a flat row-major buffer and then copy
 * it into the frame. The methods that skip ticks under their own timer return false on those
 * calls. Environment sync resizes screenshots on a background thread and hands them over through a
 * locked shared bitmap.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Media;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using ToolLibrary;
using UiLibrary;
using LangLibrary;
using Color = System.Windows.Media.Color;

namespace BelteTor
{
	/// <summary>
	/// 游戏外设类 - 鼠标,键盘,鼠标垫
	/// </summary>
	public partial class TgDevice : TgDeviceBase
	{
		/// <summary>
		/// 单个led效果，Starlit
		/// </summary>
		/// <param name="device">设备</param>
		/// <param name="region">led区域</param>
		/// <param name="ledParam">参数</param>
		public virtual bool SingleLedEffectStarlit(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
		{
			ILedTg led = this as ILedTg;

			// LedTimer counts calls here, not milliseconds. Speed 0 maps to 2; otherwise 4 -
			// Speed, so Speed 1 draws every 3rd call, 2 every 2nd, 3 on every call.
			region.LedDynamic.LedTimer += 1;
			int speed = 0;
			if (ledParam.Speed == 0)
				speed = 2;
			else
				speed = 4 - ledParam.Speed;

			if (region.LedDynamic.LedTimer >= speed)
				region.LedDynamic.LedTimer = 0;
			else
				return false;

			// At most one finished star (Step -1) is removed per drawn tick, and the break ends
			// the enumeration right after the list is changed.
			foreach (LedStarlitParam node in region.LedDynamic.StarlitParams)
			{
				if (node.Step == -1)
				{
					region.LedDynamic.StarlitParams.Remove(node);
					break;
				}
			}

			// A new star is added only while the list is below the device's MaxStarlitCount, so
			// the sky fills up by one star per drawn tick.
			if (region.LedDynamic.StarlitParams.Count < led.MaxStarlitCount)
			{
				Random rand = new Random();
				// rand.Next(0, 10000) yields 0..9999, and the modulo folds it into a valid row
				// (MatrixX) and column (MatrixY).
				int row = rand.Next(0, 10000) % region.MatrixX;
				int col = rand.Next(0, 10000) % region.MatrixY;

				// Fade step is 0.05 to 0.0999 per drawn tick, and the peak opacity runs from
				// 128/255*0.95 ≈ 0.48 to 254/255*0.95 ≈ 0.95.
				double Interval = rand.Next(500, 1000) / 10000.0;
				double MaxOpacity = rand.Next(128, 255) / 255.0 * 0.95;

				region.LedDynamic.StarlitParams.Add(new LedStarlitParam(row, col, Interval, MaxOpacity, led.LedColor[region.ID]));
			}

			// The cell is painted with the current opacity before it is stepped, so each frame
			// shows the previous tick's value. Cells without a star are not cleared and keep their
			// last colour.
			foreach (LedStarlitParam node in region.LedDynamic.StarlitParams)
			{
				region.LedFramMatrix[node.Row, node.Col].R = (Byte)(node.Colour.R * node.Opacity);
				region.LedFramMatrix[node.Row, node.Col].G = (Byte)(node.Colour.G * node.Opacity);
				region.LedFramMatrix[node.Row, node.Col].B = (Byte)(node.Colour.B * node.Opacity);

				// Step 0 fades in until MaxOpacity and Step 1 fades out to 0. For example,
				// Interval 0.05 and MaxOpacity 0.5 take 10 ticks up and 10 down.
				if (node.Step == 0)
				{
					node.Opacity += node.Interval;
					if (node.Opacity >= node.MaxOpacity)
					{
						node.Opacity = node.MaxOpacity;
						node.Step = 1;
					}
				}
				else if (node.Step == 1)
				{
					node.Opacity -= node.Interval;
					if (node.Opacity <= 0.0)
					{
						node.Opacity = 0.0;
						node.Step = 2;
					}
				}
				else if (node.Step == 2)
				{
					// Step 2 gives one more tick, in which the cell is painted at opacity 0 and
					// turns black. Then Step -1 lets the removal loop drop the star on a later
					// tick.
					node.Step = -1;
				}
			}

			return true;
		}
	
		/// <summary>
		/// 单个led效果，Lap
		/// </summary>
		/// <param name="device">设备</param>
		/// <param name="region">led区域</param>
		/// <param name="ledParam">参数</param>
		public virtual bool SingleLedEffectLap(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			// The threshold is in the same units as interval: Speed 1 needs 80 of them per step,
			// Speed 3 needs 40, and any other speed needs 60.
			int SpeedCtrl = 0;
			if (ledParam.Speed == 1)
				SpeedCtrl = 80;
			else if (ledParam.Speed == 3)
				SpeedCtrl = 40;
			else
				SpeedCtrl = 60;

			region.LedDynamic.LedTimer += interval;
			if (region.LedDynamic.LedTimer < SpeedCtrl)
				return false;
			while (region.LedDynamic.LedTimer >= interval)
			{
				region.LedDynamic.LedTimer -= SpeedCtrl;
			}
			int[] ClearIdxArray;
			// Holds the cell ids of the lit trail, one per LapParam.Count position. Entry i is the
			// cell LapMatrix maps to path position FirstId - i, so entry 0 is the head.
			ClearIdxArray = new int[region.LedDynamic.LapParam.Count];
			for (int i = 0; i < region.LedDynamic.LapParam.Count; i++)
			{
				// While the head has run past the last path position, the trail entries that are
				// past it are pinned to the path's last cell. This lets the tail drain out.
				if (region.LedDynamic.LapParam.FirstId - i >= region.MatrixX * region.MatrixY)
				{
					ClearIdxArray[i] = LapMatrix[region.MatrixX * region.MatrixY - 1];
				}
				else if (region.LedDynamic.LapParam.FirstId - i >= 0)
				{
					ClearIdxArray[i] = LapMatrix[region.LedDynamic.LapParam.FirstId - i];
				}
			}
			int Id = 0;
			for (int i = 0; i < region.MatrixX; i++)
			{
				for (int j = 0; j < region.MatrixY; j++)
				{
					// Id walks the cells row-major (i * MatrixY + j). IndexOf returns the lowest
					// trail index holding that id, so when several entries share a cell, the
					// brightest one wins.
					int index = System.Array.IndexOf(ClearIdxArray, Id);
					if (index >= 0)
					{
						// Only the R channel of the lap colour is used, and it is written to R, G
						// and B, so the trail is grey. Index 0 gets 1.1 times R and each later
						// index 0.1 less. With R = 200: head 220, index 3 gives 160, and
						// everything is clamped to 255.
						int ColorR = (int)(region.LedDynamic.LapParam.Colour.R * (11 - index) / 10.0f);
						Byte R = (Byte)(ColorR > 255 ? 255 : ColorR);
						region.LedFramMatrix[i, j].R = region.LedFramMatrix[i, j].G = region.LedFramMatrix[i, j].B = R;
					}
					else
					{
						region.LedFramMatrix[i, j] = System.Windows.Media.Color.FromRgb(0, 0, 0);
					}
					Id++;
				}
			}
			// The head runs up to cells + Count - 1 before wrapping to 0, so the whole tail leaves
			// the strip first. For example, 2x3 cells with Count 4 cycle FirstId through 0..9.
			region.LedDynamic.LapParam.FirstId++;
			if (region.LedDynamic.LapParam.FirstId >= region.MatrixX * region.MatrixY + region.LedDynamic.LapParam.Count)
			{
				region.LedDynamic.LapParam.FirstId = 0;
			}
			return true;
		}
	
		/// <summary>
		/// 单个led效果，Rainbow Wave
		/// </summary>
		/// <param name="device">设备</param>
		/// <param name="region">led区域</param>
		/// <param name="ledParam">参数</param>
		public virtual bool SingleLedEffectRainbowW(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			ILedTg led = this as ILedTg;
			int SpeedCtrl = 0;
			// Speed 1 advances 2/3 of interval per call, Speed 3 advances twice interval, and any
			// other speed advances interval itself.
			if (ledParam.Speed == 1)
				SpeedCtrl = (int)(interval * 2 / 3.0);
			else if (ledParam.Speed == 3)
				SpeedCtrl = (int)(interval * 4 / 2.0);
			else
				SpeedCtrl = interval;
			// One pattern step is taken whenever the accumulator passes 100, and only one step per
			// call. With interval 30 at Speed 3 (60 per call), steps happen on the 2nd, 4th and
			// later calls, with 20 and then 40 carried over. The method returns true even when no
			// step is taken, and the frame stays as it was.
			region.LedDynamic.LedTimer += SpeedCtrl;
			if (region.LedDynamic.LedTimer > 100)
			{
				region.LedDynamic.LedTimer -= 100;
				Color[] TempLedMatrix;
				TempLedMatrix = new Color[region.MatrixX * region.MatrixY];
				// Flag and Offset are passed by ref, so whatever position RainbowWRun keeps is
				// stored on the region between calls. TempLedMatrix is laid out row-major with
				// MatrixY entries per row.
				LedInterface.RainbowWRun(led.RainbowArray, region.LedDynamic.RainbowWParam.RandColor, ref TempLedMatrix, region.MatrixX, region.MatrixY, ref region.LedDynamic.RainbowWParam.Flag, ref region.LedDynamic.RainbowWParam.Offset);
				// Copies the flat buffer into the 2-D frame: element i * MatrixY + j goes to row
				// i, column j.
				for (int i = 0; i < region.MatrixX; i++)
				{
					for (int j = 0; j < region.MatrixY; j++)
					{
						region.LedFramMatrix[i, j] = TempLedMatrix[i * region.MatrixY + j];
					}
				}
			}
			return true;
		}
	

		/// <summary>
		/// 单个led效果，LightWave
		/// </summary>
		/// <param name="device">设备</param>
		/// <param name="region">led区域</param>
		/// <param name="ledParam">参数</param>
		public virtual bool SingleLedEffectLightWave(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			ILedTg led = this as ILedTg;
			int SpeedCtrl = 0;
			if (ledParam.Speed == 1)
				SpeedCtrl = (int)(interval * 2 / 3.0);
			else if (ledParam.Speed == 3)
				SpeedCtrl = (int)(interval * 4 / 2.0);
			else
				SpeedCtrl = interval;
			region.LedDynamic.LedTimer += SpeedCtrl;
			// Same scheme as Rainbow Wave, with a step every 80 accumulated units instead of 100.
			if (region.LedDynamic.LedTimer > 80)
			{
				region.LedDynamic.LedTimer -= 80;
				Color[] TempLedMatrix;
				TempLedMatrix = new Color[region.MatrixX * region.MatrixY];
				LedInterface.LightWaveRun(led.LightWaveArray, region.LedDynamic.LightWaveParam.RandColor, ref TempLedMatrix, region.MatrixX, region.MatrixY, ref region.LedDynamic.LightWaveParam.Flag, ref region.LedDynamic.LightWaveParam.Offset);
				for (int i = 0; i < region.MatrixX; i++)
				{
					for (int j = 0; j < region.MatrixY; j++)
					{
						region.LedFramMatrix[i, j] = TempLedMatrix[i * region.MatrixY + j];
					}
				}
			}
			return true;
		}
	

		/// <summary>
		/// 单个led效果，Steady Stream
		/// </summary>
		/// <param name="device">设备</param>
		/// <param name="region">led区域</param>
		/// <param name="ledParam">参数</param>
		public virtual bool SingleLedEffectSteadyStream(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			int SpeedCtrl = 0;
			if (ledParam.Speed == 1)
				SpeedCtrl = (int)(interval * 2 / 3.0);
			else if (ledParam.Speed == 3)
				SpeedCtrl = (int)(interval * 4 / 2.0);
			else
				SpeedCtrl = interval;
			// The effect's own Flag serves as the time accumulator, stepping every 70 units, and
			// LedTimer is not used.
			region.LedDynamic.SteadystreamParam.Flag += SpeedCtrl;
			if (region.LedDynamic.SteadystreamParam.Flag > 70)
			{
				region.LedDynamic.SteadystreamParam.Flag -= 70;
				Color[] TempLedMatrix;
				TempLedMatrix = new Color[region.MatrixX * region.MatrixY];
				// Offset is kept across calls through the ref, and only the stream colour and the
				// region size are given as inputs.
				LedInterface.SteadyStreamRun(region.LedDynamic.SteadystreamParam.Colour, ref TempLedMatrix, region.MatrixX, region.MatrixY, ref region.LedDynamic.SteadystreamParam.Offset);
				for (int i = 0; i < region.MatrixX; i++)
				{
					for (int j = 0; j < region.MatrixY; j++)
					{
						region.LedFramMatrix[i, j] = TempLedMatrix[i * region.MatrixY + j];
					}
				}
			}
			return true;
		}
	

		/// <summary>
		/// 单个led效果，Audio Visualize
		/// </summary>
		/// <param name="device">设备</param>
		/// <param name="region">led区域</param>
		/// <param name="ledParam">参数</param>
		public virtual bool SingleLedEffectAudioVisualizer(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval, Object obj)
		{
			ILedTg led = this as ILedTg;
			// The configured AVS mode picks the foreground pattern. In Static every cell takes
			// RandColor; in Wave each column takes one gradient colour. Any other effect leaves
			// MatrixColor as it was on the previous call.
			if (led.AvsEffect[ledParam.AvsMode] == LedEffectIndex.Static)
			{
				for (int i = 0; i < region.MatrixX; i++)
				{
					for (int j = 0; j < region.MatrixY; j++)
					{
						region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j] = region.LedDynamic.AudiovisualizerParam.RandColor;
					}
				}
			}
			else if (led.AvsEffect[ledParam.AvsMode] == LedEffectIndex.Wave)
			{
				int SpeedCtrl = 0;
				// In this effect Speed 3 is 1.5 times interval, unlike the 2 times used by the
				// other wave effects.
				if (ledParam.Speed == 1)
					SpeedCtrl = (int)(interval * 2 / 3.0);
				else if (ledParam.Speed == 3)
					SpeedCtrl = (int)(interval * 3 / 2.0);
				else
					SpeedCtrl = interval;
				region.LedDynamic.WaveParam.Flag += SpeedCtrl;


				//显示单色波
				if (region.Flag == 1 || region.Flag == 0)
				{
					// region.Flag 0 or 1 passes 0 as the third argument and any other value passes
					// 1. Both calls fill WaveColors with one entry per column, advancing Flag and
					// Idx by ref.
					LedInterface.GetGradientSingle(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, 0, ref region.LedDynamic.WaveParam.Idx, ref region.LedDynamic.WaveParam.WaveColors, led.WaveLevelList[region.ID]);
				}
				else
				{
					LedInterface.GetGradientSingle(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, 1, ref region.LedDynamic.WaveParam.Idx, ref region.LedDynamic.WaveParam.WaveColors, led.WaveLevelList[region.ID]);
				}


				// Every row of column j gets WaveColors[j], so the gradient runs along the
				// columns.
				for (int j = 0; j < region.MatrixY; j++)
				{
					for (int c = 0; c < region.MatrixX; c++)
					{
						region.LedDynamic.AudiovisualizerParam.MatrixColor[c, j] = region.LedDynamic.WaveParam.WaveColors[j];
					}
				}
			}


			//Background
			if (ledParam.IsAvsBgSynced)
			{
				// Synced background is a grey at 30% of the foreground's R channel, written to
				// both the frame and MatrixBgColor. For example, R = 200 gives 60.
				for (int i = 0; i < region.MatrixX; i++)
				{
					for (int j = 0; j < region.MatrixY; j++)
					{
						region.LedFramMatrix[i, j].R = region.LedFramMatrix[i, j].B = region.LedFramMatrix[i, j].G = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j].R = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j].G = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j].B = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j].R * 0.3);
					}
				}
			}
			else
			{
				// Without sync, the frame and the stored background are both cleared to black
				// before the audio data is drawn over them.
				Color tempColor = System.Windows.Media.Color.FromRgb(0, 0, 0);
				for (int i = 0; i < region.MatrixX; i++)
				{
					for (int j = 0; j < region.MatrixY; j++)
					{
						region.LedFramMatrix[i, j] = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j] = tempColor;
					}
				}
			}


			// With no audio data, only the background is shown. A non-double[] obj reaches the
			// parsers as null. A device implementing both interfaces takes the mouse path, because
			// IMouse is checked first.
			if (obj != null)
			{
				double[] audioDatas = obj as double[];
				if (this is IMouse)
				{
					ParseMouseAudiovisualData(region, audioDatas, region.LedDynamic.AudiovisualizerParam.MatrixColor, region.LedDynamic.AudiovisualizerParam.MatrixBgColor);
				}
				else if (this is IKeyboard)
				{
					ParseKeyboardAudiovisualData(region,audioDatas, region.LedDynamic.AudiovisualizerParam.MatrixColor, region.LedDynamic.AudiovisualizerParam.MatrixBgColor);
				}
			}
			return true;
		}
	

		/// <summary>
		/// 单个led效果，Environment Synchronisation
		/// </summary>
		/// <param name="device">设备</param>
		/// <param name="region">led区域</param>
		/// <param name="ledParam">参数</param>
		public virtual bool SingleLedEffectEnvironment(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval, Object obj)
		{
			// Returns true for any non-null obj, even one that is not a Bitmap, and false only
			// when obj is null.
			if (obj != null)
			{
				Bitmap bmp = obj as Bitmap;
				if (bmp != null)
				{
					// Each call starts a new background thread that scales the capture to MatrixY
					// pixels wide by MatrixX high. bmp is read on that thread after this method
					// has returned.
					Thread threadCapture = new Thread(() =>
						{
							Bitmap resized = GdiPlus.ResizeImage(bmp, region.MatrixY, region.MatrixX, 0);
							if (resized != null)
								lock (s_bmpCaptureResizeLock)
								{
									// The new bitmap is swapped in and the old one is disposed
									// inside the same lock the renderer takes, so GetPixel below
									// never runs on a bitmap while it is being replaced.
									var previous = _bmpCaptureResize;
									_bmpCaptureResize = resized;
									if (previous != null)
										previous.Dispose();
								}
							return;
						});
					threadCapture.IsBackground = true;
					threadCapture.Start();

					//显示屏幕截图取灰度图
					lock (s_bmpCaptureResizeLock)
					if (_bmpCaptureResize != null)
					{
						// This draws whatever resize finished last, usually from an earlier call,
						// because the thread started above has most likely not finished yet.
						// Nothing is drawn until the first resize completes.
						for (int row = 0; row < region.MatrixX; row++)
						{
							for (int column = 0; column < region.MatrixY; column++)
							{
								System.Drawing.Color pixel = _bmpCaptureResize.GetPixel(column, row);
								// Luma weights 0.299/0.587/0.114 give one grey level per pixel.
								// For example, pure red (255, 0, 0) becomes 76.
								double gray = pixel.R * 0.299 + pixel.G * 0.587 + pixel.B * 0.114;
								region.LedFramMatrix[row, column] = System.Windows.Media.Color.FromRgb((Byte)gray, (Byte)gray, (Byte)gray);
							}
						}
					}
				}
				return true;
			}

			return false;
		}
	

		/// <summary>
		/// 单个led效果，Light Waterfall
		/// </summary>
		/// <param name="device">设备</param>
		/// <param name="region">led区域</param>
		/// <param name="ledParam">参数</param>
		public virtual bool SingleLedEffectLightWaterfall(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			ILedTg led = this as ILedTg;
			int SpeedCtrl = 0;
			if (ledParam.Speed == 1)
				SpeedCtrl = (int)(interval * 2 / 3.0);
			else if (ledParam.Speed == 3)
				SpeedCtrl = (int)(interval * 4 / 2.0);
			else
				SpeedCtrl = interval;
			region.LedDynamic.WaterfallParam.Flag += SpeedCtrl;


			// ledParam.Flag 0, 1 or 3 passes 0 as the gradient's third argument and any other
			// value passes 1. The gradient length is MatrixY.
			if (ledParam.Flag == 3 || ledParam.Flag == 1 || ledParam.Flag == 0)
			{
				LedInterface.GetGradientSingle(region.MatrixY, ref region.LedDynamic.WaterfallParam.Flag, 0, ref region.LedDynamic.WaterfallParam.Idx, ref region.LedDynamic.WaterfallParam.WaveColors, led.WaterfalllList[region.ID]);
			}
			else
			{
				LedInterface.GetGradientSingle(region.MatrixY, ref region.LedDynamic.WaterfallParam.Flag, 1, ref region.LedDynamic.WaterfallParam.Idx, ref region.LedDynamic.WaterfallParam.WaveColors, led.WaterfalllList[region.ID]);
			}

			// Each row j takes WaveColors[j] across all of its columns, so the waterfall colours
			// change from row to row.
			for (int j = 0; j < region.MatrixX; j++)
			{
				for (int c = 0; c < region.MatrixY; c++)
				{
					region.LedFramMatrix[j, c] = region.LedDynamic.WaterfallParam.WaveColors[j];
				}
			}
			return true;
		}
	

		/// <summary>
		/// 单个led效果，Rain Scene
		/// </summary>
		/// <param name="device">设备</param>
		/// <param name="region">led区域</param>
		/// <param name="ledParam">参数</param>
		public virtual bool SingleLedEffectRainScene(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
		{
			ILedTg led = this as ILedTg;

			// Uses the same call-counting throttle as Starlit: Speed 0 maps to 2 calls, otherwise
			// 4 - Speed calls per drawn tick.
			region.LedDynamic.LedTimer += 1;
			int speed = 0;
			if (ledParam.Speed == 0)
				speed = 2;
			else
				speed = 4 - ledParam.Speed;

			if (region.LedDynamic.LedTimer >= speed)
				region.LedDynamic.LedTimer = 0;
			else
				return false;

			List<LedStarlitParam> TempLedStarlitParam;
			// The loop walks a snapshot so it can add and remove entries of the live list during
			// the pass.
			TempLedStarlitParam = new List<LedStarlitParam>(region.LedDynamic.StarlitParams);
			foreach (LedStarlitParam node in TempLedStarlitParam)
			{
				// Every drop that is fading out (Step 1) spawns a copy one row lower, unless it is
				// already on the last row. This makes the falling trail, and a drop that stays in
				// Step 1 for several ticks spawns once per tick.
				if (node.Step == 1)
				{
					if (node.Row < region.MatrixX - 1)
					{
						LedStarlitParam vTempStarlitParam;
						vTempStarlitParam = new LedStarlitParam(node.Row + 1, node.Col, node.Interval, node.MaxOpacity, node.Colour);
						region.LedDynamic.StarlitParams.Add(vTempStarlitParam);
					}

				}
				else if (node.Step == -1)
				{
					// Finished drops are removed here, each one on the tick after it reaches Step
					// -1.
					region.LedDynamic.StarlitParams.Remove(node);
				}
			}

			// The drop list is capped at three times the cell count. New drops always start at row
			// 0 in a random column.
			if (region.LedDynamic.StarlitParams.Count < region.MatrixY * region.MatrixX * 3)
			{
				Random rand = new Random();
				int row = 0;
				int col = rand.Next(0, 10000) % region.MatrixY;

				// A fixed step of 0.3 makes drops brighten and fade within a few ticks.
				double Interval = 0.3;
				double MaxOpacity = rand.Next(128, 255) / 255.0 * 0.95;

				region.LedDynamic.StarlitParams.Add(new LedStarlitParam(row, col, Interval, MaxOpacity, led.LedColor[region.ID]));
			}

			foreach (LedStarlitParam node in region.LedDynamic.StarlitParams)
			{
				region.LedFramMatrix[node.Row, node.Col].R = (Byte)(node.Colour.R * node.Opacity);
				region.LedFramMatrix[node.Row, node.Col].G = (Byte)(node.Colour.G * node.Opacity);
				region.LedFramMatrix[node.Row, node.Col].B = (Byte)(node.Colour.B * node.Opacity);

				if (node.Step == 0)
				{
					node.Opacity += node.Interval;
					// The rise stops at MaxOpacity / 1.5 and then jumps straight to the full
					// MaxOpacity. For example, with MaxOpacity 0.9 and a start at 0, the drop goes
					// 0.3 → 0.6, jumps to 0.9, and falls at 0.6 per tick to 0.3 and then 0.
					if (node.Opacity >= node.MaxOpacity / 1.5)
					{
						node.Opacity = node.MaxOpacity;
						node.Step = 1;
					}
				}
				else if (node.Step == 1)
				{
					node.Opacity -= node.Interval * 2;
					if (node.Opacity <= 0.0)
					{
						node.Opacity = 0.0;
						node.Step = 2;
					}
				}
				else if (node.Step == 2)
				{
					node.Step = -1;
				}
			}

			return true;
		}
	

		/// <summary>
		/// 单个led效果，Scan
		/// </summary>
		/// <param name="device">设备</param>
		/// <param name="region">led区域</param>
		/// <param name="ledParam">参数</param>
		public virtual bool SingleLedEffectScan(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			// LedTimer is used only as a first-call marker: the scan starts at FirstId 0 once, and
			// LedTimer is then left at 1.
			if (region.LedDynamic.LedTimer == 0)
			{
				region.LedDynamic.ScanParam.FirstId = 0;
				region.LedDynamic.LedTimer++;
			}

			int SpeedCtrl = 0;
			if (ledParam.Speed == 1)
				SpeedCtrl = 80;
			else if (ledParam.Speed == 3)
				SpeedCtrl = 40;
			else
				SpeedCtrl = 60;

			region.LedDynamic.ScanParam.Flag += interval;
			if (region.LedDynamic.ScanParam.Flag < SpeedCtrl)
				return false;
			while (region.LedDynamic.ScanParam.Flag >= interval)
			{
				region.LedDynamic.ScanParam.Flag -= SpeedCtrl;
			}
			// The forward sweep runs until FirstId reaches MatrixX + MatrixY, which is far enough
			// for the band to pass the last diagonal.
			int maxFirstId = region.MatrixX + region.MatrixY;
			if (region.LedDynamic.ScanParam.IsBackward)
			{
				for (int i = 0; i < region.MatrixX; i++)
				{
					for (int j = 0; j < region.MatrixY; j++)
					{
						// Cells with the same i + j lie on one diagonal. baseCount is how far
						// behind the leading diagonal a cell is, and only cells 0..MatrixX-1
						// behind it are lit. Rows are drawn bottom-up through MatrixX - i - 1.
						int baseCount = region.LedDynamic.ScanParam.FirstId - j - i;
						if (baseCount >= 0 && baseCount < region.MatrixX)
						{
							Color color = region.LedDynamic.ScanParam.SingleColor;
							// Backward sweep: brightness grows with baseCount, so the leading
							// diagonal is black. With MatrixX 4 and R 200, baseCount 0..3 gives 0,
							// 50, 100 and 150 by integer division.
							int value = color.R * baseCount / region.MatrixX;
							region.LedFramMatrix[region.MatrixX - i - 1, j].R = (byte)(value > 255 ? 255 : value);
							value = color.G * baseCount / region.MatrixX;
							region.LedFramMatrix[region.MatrixX - i - 1, j].G = (byte)(value > 255 ? 255 : value);
							value = color.B * baseCount / region.MatrixX;
							region.LedFramMatrix[region.MatrixX - i - 1, j].B = (byte)(value > 255 ? 255 : value);
						}
						else
						{
							region.LedFramMatrix[region.MatrixX - i - 1, j] = System.Windows.Media.Color.FromRgb(0, 0, 0);
						}
					}
				}
				// Bounces back to forward once FirstId has gone below 0. FirstId is then raised by
				// 1 instead of being lowered.
				if (region.LedDynamic.ScanParam.FirstId < 0)
				{
					region.LedDynamic.ScanParam.IsBackward = false;
					region.LedDynamic.ScanParam.FirstId += 1;
				}
				else
				{
					region.LedDynamic.ScanParam.FirstId -= 1;
				}
			}
			else
			{
				for (int i = 0; i < region.MatrixX; i++)
				{
					for (int j = 0; j < region.MatrixY; j++)
					{
						int baseCount = region.LedDynamic.ScanParam.FirstId - j - i;

						if (baseCount >= 0 && baseCount < region.MatrixX)
						{
							Color color = region.LedDynamic.ScanParam.SingleColor;
							// Forward sweep: the leading diagonal is brightest. With MatrixX 4 and
							// R 200, baseCount 0..3 gives 200, 150, 100 and 50.
							int value = color.R * (region.MatrixX - baseCount) / region.MatrixX;
							region.LedFramMatrix[region.MatrixX - i - 1, j].R = (byte)(value > 255 ? 255 : value);
							value = color.G * (region.MatrixX - baseCount) / region.MatrixX;
							region.LedFramMatrix[region.MatrixX - i - 1, j].G = (byte)(value > 255 ? 255 : value);
							value = color.B * (region.MatrixX - baseCount) / region.MatrixX;
							region.LedFramMatrix[region.MatrixX - i - 1, j].B = (byte)(value > 255 ? 255 : value);

						}
						else
						{
							region.LedFramMatrix[region.MatrixX - i - 1, j] = System.Windows.Media.Color.FromRgb(0, 0, 0);
						}
					}
				}
				// Once FirstId reaches maxFirstId, the direction flips and FirstId steps back by
				// one, so the sweep reverses smoothly.
				if (region.LedDynamic.ScanParam.FirstId >= maxFirstId)
				{
					region.LedDynamic.ScanParam.IsBackward = true;
					region.LedDynamic.ScanParam.FirstId -= 1;
				}
				else
				{
					region.LedDynamic.ScanParam.FirstId += 1;
				}
			}
			return true;
		}
	

		/// <summary>
		/// 单个led效果，Fireworks
		/// </summary>
		/// <param name="device">设备</param>
		/// <param name="region">led区域</param>
		/// <param name="ledParam">参数</param>
		public virtual bool SingleLedEffectFireworks(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			// These values are timer divisors: Speed 1 advances on every 3rd timer count (slowest)
			// and Speed 3 on every count.
			int SpeedCtrl = 0;
			if (ledParam.Speed == 1)
				SpeedCtrl = 3;
			else if (ledParam.Speed == 3)
				SpeedCtrl = 1;
			else
				SpeedCtrl = 2;

			Random rand = new Random();
			// Flag 0 means a new firework must be set up: pick a launch cell and a direction, and
			// reset the counters for this launch.
			if (region.LedDynamic.FireworksParam.Flag == 0)
			{
				if (region.MatrixX % 2 == 0)
				{
					// For an even row count, launch cells come from the two middle rows (halfX - 1
					// and halfX), from column halfX + 2 on. Ids from the two rows are interleaved.
					// For example, with 4x12 the launch cells are 16, 28, 17, 29 and so on.
					int halfX = region.MatrixX / 2;
					region.LedDynamic.FireworksParam.DoubleY = true;
					region.LedDynamic.FireworksParam.FirstIdArray = new int[Math.Max(region.MatrixY - 2 * (halfX + 2), 0) * 2];
					int id = 0;
					for (int i = 0; i < region.MatrixY - 2 * (halfX + 2); i++)
					{
						// Ids are row-major: row * MatrixY + column.
						region.LedDynamic.FireworksParam.FirstIdArray[id] = (halfX - 1) * region.MatrixY + halfX + 2 + i;
						region.LedDynamic.FireworksParam.FirstIdArray[id + 1] = halfX * region.MatrixY + halfX + 2 + i;
						id += 2;
					}
				}
				else
				{
					int halfX = region.MatrixX / 2;
					region.LedDynamic.FireworksParam.DoubleY = false;
					region.LedDynamic.FireworksParam.FirstIdArray = new int[Math.Max(region.MatrixY - 2 * halfX, 0)];
					int id = 0;
					for (int i = 0; i < region.MatrixY - 2 * halfX; i++)
					{
						// For an odd row count, only row halfX - 1 is used, starting at column
						// halfX - 1.
						region.LedDynamic.FireworksParam.FirstIdArray[id] = (halfX - 1) * region.MatrixY + halfX + i - 1;
						id += 1;
					}
				}

				// FirstIdArray is empty, and no firework is launched, unless MatrixY > 2 * (halfX + 2)
				// for even MatrixX and MatrixY > 2 * halfX for odd.
				if (region.LedDynamic.FireworksParam.FirstIdArray.Length == 0)
					return true;
				// A random launch cell is picked from the candidates. The length check above keeps
				// this modulo from dividing by zero.
				int startIndex = rand.Next(0, 10000) % region.LedDynamic.FireworksParam.FirstIdArray.Length;
				region.LedDynamic.FireworksParam.FirstId = region.LedDynamic.FireworksParam.FirstIdArray[startIndex];
				// maxOffset is the distance to the nearer end of the launch row: the smaller of
				// the column index and the cells left to the row's last cell. For example, with
				// MatrixY 12 and FirstId 16 (row 1, column 4), that is min(4, 7) = 4.
				region.LedDynamic.FireworksParam.maxOffset = region.LedDynamic.FireworksParam.FirstId % region.MatrixY < region.MatrixY * (region.LedDynamic.FireworksParam.FirstId / region.MatrixY + 1) - 1 - region.LedDynamic.FireworksParam.FirstId ? region.LedDynamic.FireworksParam.FirstId % region.MatrixY : region.MatrixY * (region.LedDynamic.FireworksParam.FirstId / region.MatrixY + 1) - 1 - region.LedDynamic.FireworksParam.FirstId;
				region.LedDynamic.FireworksParam.Flag = 1;
				region.LedDynamic.FireworksParam.FireFlag = 0;
				region.LedDynamic.FireworksParam.WaitTime = 10;
				// LineId is 1 when the launch cell lies in the second half of the cell ids, and 0
				// otherwise.
				if (region.LedDynamic.FireworksParam.FirstId > region.MatrixY * region.MatrixX / 2 - 1)
					region.LedDynamic.FireworksParam.LineId = 1;
				else
					region.LedDynamic.FireworksParam.LineId = 0;
				rand = new Random();
				// Direction 0 launches from the row's first cell and direction 1 from its last
				// cell. MaxSendOffset is the distance to the launch cell. For FirstId 16 in a
				// 12-column row, direction 0 gives SendId 12 and 4, and direction 1 gives SendId
				// 23 and 7.
				int Direction_Val = rand.Next(0, 10000) % 2;
				switch (Direction_Val)
				{
					case 0:
						region.LedDynamic.FireworksParam.SendId = region.LedDynamic.FireworksParam.FirstId / region.MatrixY * region.MatrixY;
						region.LedDynamic.FireworksParam.MaxSendOffset = region.LedDynamic.FireworksParam.FirstId - region.LedDynamic.FireworksParam.SendId;
						break;
					case 1:
						region.LedDynamic.FireworksParam.SendId = (region.LedDynamic.FireworksParam.FirstId / region.MatrixY + 1) * region.MatrixY - 1;
						region.LedDynamic.FireworksParam.MaxSendOffset = region.LedDynamic.FireworksParam.SendId - region.LedDynamic.FireworksParam.FirstId;
						break;
					default:
						break;
				}
				region.LedDynamic.FireworksParam.SendDirection = Direction_Val;
				// The firework is always white, with no use of the profile colour.
				region.LedDynamic.FireworksParam.SingleColor = System.Windows.Media.Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF);
			}
			Color[] TempLedMatrix;
			TempLedMatrix = new Color[region.MatrixX * region.MatrixY];
			// LedInterface.FireworksRun draws the current phase from FireFlag, the offsets and
			// timer. timer is passed by ref, and until FireFlag is 2 this is the only place in
			// this method where timer can change.
			if (region.LedDynamic.FireworksParam.Flag < 2)
			{
				LedInterface.FireworksRun(region.LedDynamic.FireworksParam.SingleColor, ref TempLedMatrix, region.LedDynamic.FireworksParam.FireFlag, region.MatrixY, region.MatrixX, ref region.LedDynamic.FireworksParam.timer, region.LedDynamic.FireworksParam.Offset, region.LedDynamic.FireworksParam.SendOffset, region.LedDynamic.FireworksParam.SendDirection, region.LedDynamic.FireworksParam.FirstId, region.LedDynamic.FireworksParam.SendId, region.LedDynamic.FireworksParam.LineId, region.LedDynamic.FireworksParam.DoubleY);
				for (int i = 0; i < region.MatrixX; i++)
				{
					for (int j = 0; j < region.MatrixY; j++)
					{
						region.LedFramMatrix[i, j] = TempLedMatrix[i * region.MatrixY + j];
					}
				}
			}
			// The launch travels one cell whenever timer is a multiple of SpeedCtrl, until it
			// reaches MaxSendOffset. Then FireFlag 1 starts the burst.
			if (region.LedDynamic.FireworksParam.SendOffset <= region.LedDynamic.FireworksParam.MaxSendOffset - 1)
			{
				if (region.LedDynamic.FireworksParam.timer % SpeedCtrl == 0)
					region.LedDynamic.FireworksParam.SendOffset = region.LedDynamic.FireworksParam.SendOffset + 1;
			}
			else
				region.LedDynamic.FireworksParam.FireFlag = 1;
			// The burst widens only after timer passes (SendOffset + 1) * SpeedCtrl, on multiples
			// of SpeedCtrl. Once it grows past maxOffset, FireFlag 2 ends it.
			if (region.LedDynamic.FireworksParam.Offset <= region.LedDynamic.FireworksParam.maxOffset)
			{
				if (region.LedDynamic.FireworksParam.timer > (region.LedDynamic.FireworksParam.SendOffset + 1) * SpeedCtrl && region.LedDynamic.FireworksParam.timer % SpeedCtrl == 0)
				region.LedDynamic.FireworksParam.Offset = region.LedDynamic.FireworksParam.Offset + 1;
			}
			else
				region.LedDynamic.FireworksParam.FireFlag = 2;
			// After the burst, timer is counted here and WaitTime drops every 5 counts. The pause
			// from WaitTime 10 therefore lasts 50 counts before the next launch.
			if (region.LedDynamic.FireworksParam.FireFlag == 2)
			{
				region.LedDynamic.FireworksParam.timer++;
				if (region.LedDynamic.FireworksParam.timer % 5 == 0)
				{
					region.LedDynamic.FireworksParam.WaitTime--;
					if (region.LedDynamic.FireworksParam.WaitTime == 0)
					{
						// The parameters are replaced with a fresh object, so the next call runs
						// the setup again with new random choices.
						region.LedDynamic.FireworksParam = new LedFireworksParam();
						region.LedDynamic.FireworksParam.Flag = 0;
					}
				}
			}
			return true;
		}
	

		/// <summary>
		/// 单个led效果，Collision
		/// </summary>
		/// <param name="device">设备</param>
		/// <param name="region">led区域</param>
		/// <param name="ledParam">参数</param>
		public virtual bool SingleLedEffectCollision(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			// The threshold is in interval units: Speed 1 needs 100, Speed 3 needs 40, and any
			// other speed needs 80.
			int SpeedCtrl = 0;
			if (ledParam.Speed == 1)
				SpeedCtrl = 100;
			else if (ledParam.Speed == 3)
				SpeedCtrl = 40;
			else
				SpeedCtrl = 80;
			
			region.LedDynamic.LedTimer += interval;
			if (region.LedDynamic.LedTimer < SpeedCtrl)
				return false;
			while (region.LedDynamic.LedTimer >= interval)
			{
				region.LedDynamic.LedTimer -= SpeedCtrl;
			}
			Random rand = new Random();
			// Setup on the first call: a random start cell, a list of the border cells, and an
			// initial RunDirection. The start cell may be inside the grid.
			if (region.LedDynamic.CollisionParam.Flag == 0)
			{
				region.LedDynamic.CollisionParam.FirstId = rand.Next(0, 10000) % (region.MatrixY * region.MatrixX);
				// The border has 2 * (MatrixY + MatrixX - 2) cells. For example, 3x4 gives 10.
				region.LedDynamic.CollisionParam.OutLineArray = new int[2 * (region.MatrixY + region.MatrixX - 2)];
				region.LedDynamic.CollisionParam.RunLedIds = new int[MAX_COLL_RUN_LED];
				region.LedDynamic.CollisionParam.Colour = System.Windows.Media.Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF);
				// Layout: indexes 0..MatrixY-1 are the top row and the next MatrixY are the bottom
				// row. After that come the left column's inner cells, then the right column's. For
				// 3x4 the array is 0,1,2,3, then 8,9,10,11, then 4 and 7.
				int outlineIndex = 0;
				for (int i = 0; i < region.MatrixY; i++)
				{
					region.LedDynamic.CollisionParam.OutLineArray[i] = i;
					region.LedDynamic.CollisionParam.OutLineArray[i + region.MatrixY] = region.MatrixY * (region.MatrixX - 1) + i;
					outlineIndex += 2;
				}
				// outlineIndex starts at 2 * MatrixY here. The right-column entry sits MatrixX - 2
				// slots after its left-column partner.
				for (int i = 1; i < region.MatrixX - 1; i++)
				{
					region.LedDynamic.CollisionParam.OutLineArray[outlineIndex] = i * region.MatrixY;
					region.LedDynamic.CollisionParam.OutLineArray[outlineIndex + region.MatrixX - 2] = (i + 1) * region.MatrixY - 1;
					outlineIndex++;
				}
				bool arrayFoundFlag = false;
				for (int i = 0; i < region.LedDynamic.CollisionParam.OutLineArray.Length; i++)
				{
					if (region.LedDynamic.CollisionParam.FirstId == region.LedDynamic.CollisionParam.OutLineArray[i])
					{
						arrayFoundFlag = true;
						// Corner starts get fixed directions: top-left 2, top-right 3, bottom-left
						// 1 and bottom-right 0. Other top or bottom cells set no direction here.
						if (i == 0)
						{
							region.LedDynamic.CollisionParam.RunDirection = 2;
						}
						if (i == region.MatrixY - 1)
						{
							region.LedDynamic.CollisionParam.RunDirection = 3;
						}
						if (i == region.MatrixY)
						{
							region.LedDynamic.CollisionParam.RunDirection = 1;
						}
						if (i == region.MatrixY * 2 - 1)
						{
							region.LedDynamic.CollisionParam.RunDirection = 0;
						}
						// The split at MatrixY * 2 + MatrixX - 2 treats the first MatrixX - 2 side
						// entries as the left column, matching the layout.
						if (i > region.MatrixY * 2 - 1 && i < region.MatrixY * 2 + region.MatrixX - 2)
						{
							rand = new Random();
							if (rand.Next(0, 10000) % 2 == 0)
							{
								region.LedDynamic.CollisionParam.RunDirection = 1;
							}
							else
							{
								region.LedDynamic.CollisionParam.RunDirection = 2;
							}
						}
						if (i >= region.MatrixY * 2 + region.MatrixX - 2)
						{
							rand = new Random();
							if (rand.Next(0, 10000) % 2 == 0)
							{
								region.LedDynamic.CollisionParam.RunDirection = 0;
							}
							else
							{
								region.LedDynamic.CollisionParam.RunDirection = 3;
							}
						}
					}
				}
				// An inner start takes a random direction 0..3. RunDirectionType is 0 for
				// directions 1 and 3 and 1 for directions 0 and 2. Border starts leave
				// RunDirectionType unchanged.
				if (!arrayFoundFlag)
				{
					rand = new Random();
					region.LedDynamic.CollisionParam.RunDirection = rand.Next(0, 10000) % 4;
					if (region.LedDynamic.CollisionParam.RunDirection == 3 || region.LedDynamic.CollisionParam.RunDirection == 1)
						region.LedDynamic.CollisionParam.RunDirectionType = 0;
					else
						region.LedDynamic.CollisionParam.RunDirectionType = 1;
				}
				region.LedDynamic.CollisionParam.Flag = 1;
			}
			Color[] TempLedMatrix;
			TempLedMatrix = new Color[region.MatrixX * region.MatrixY];
			// RunLedIds, RunDirection and FirstId are passed by ref, so the moving lights and
			// their heading carry over to the next call. The border list is passed as read input.
			LedInterface.CollisionRun(region.LedDynamic.CollisionParam.Colour, ref TempLedMatrix, ref region.LedDynamic.CollisionParam.RunLedIds, region.MatrixY, region.MatrixX,
					region.LedDynamic.CollisionParam.OutLineArray, ref region.LedDynamic.CollisionParam.RunDirection, region.LedDynamic.CollisionParam.RunDirectionType, ref region.LedDynamic.CollisionParam.FirstId);
			for (int i = 0; i < region.MatrixX; i++)
			{
				for (int j = 0; j < region.MatrixY; j++)
				{
					region.LedFramMatrix[i, j] = TempLedMatrix[i * region.MatrixY + j];
				}
			}
			return true;
		}
	}
}
