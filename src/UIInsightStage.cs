/*
 * Drives one insight stage panel. LateUpdate refreshes the production, timer and reward texts from
 * the bound InsightStage, toggles the begin and began cues, and sizes the panel from the time
 * left. It also walks a crowd of worker sprites across Panel_Workers, and every three to five
 * seconds during a mission it hands an idle worker near the centre a pooled UIIDiscovery carrying
 * a random resource sprite. Initialise must run first, because LateUpdate does nothing while Stage
 * is null.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;

public class UIInsightStage : MonoBehaviour {
    [NonSerialized]
    public UIWInsightPen Insight;
    [NonSerialized]
    public InsightStage Stage;
    
    public DynamicTextSet DynamicText;
    public RectTransform Panel_Workers;
    public RectTransform Panel_Production;
    public RectTransform Panel_Content;
    public LayoutElement LayoutElement;
    public Slider SLD_Timer;
    public RectTransform Panel_BeginCue;
    public RectTransform Panel_BeganCue;
    public UINotificationIcon ICO_Notification;

    public float TimeSinceGather { get { return Time.time - lastGatherTime; } }
    private float lastGatherTime = -1f;

    private IncomeDisplay incomeDisplay;
    public string WorkerName;
    public bool IsSwimming;
    public UIIWorker WorkerPrefab;
    public UIIDiscovery DiscoveryPrefab;

    public Color KeyColour = Color.white;

    private List<UIIWorker> workers = new List<UIIWorker>();
    private List<UIIDiscovery> discoveries = new List<UIIDiscovery>();

    public Sprite[] Resources;
    public RectTransform[] Props;

    /// <summary>
    /// Stores the pen and stage before anything else, because UpdateLayoutElement at the end reads
    /// Stage.
    /// </summary>
    public void Initialise(UIWInsightPen insight, InsightStage stage) {
        Insight = insight;
        Stage = stage;

        DynamicText.Require();
        DynamicText.SetDynamic("Name", stage.name);
        DynamicText.SetDynamic("WName", WorkerName);
        DynamicText.SetDynamic("Name", stage.Mission.ComputeName());

        UpdateLayoutElement();
    }

    public InsightStage GetStage() {
        return Stage;
    }
    public void LateUpdate() {
        InsightStage stage = GetStage();

        if (stage == null) return;

        // Per-second income times sixty, so the Production text shows a per-minute rate.
        Number income = stage.GetIncomePerSecond() * Number.Sixty;
        DynamicText.SetDynamic("Production", UIGame.StringifyValue(income, false, 4));
        DynamicText.SetDynamic("Timer",
            stage.IsMissionActive
            ? UIGame.StringifyTime(stage.Timer, UIGame.TimeFormat.SmallSecondsPlus.SetItems(2))
            : UIGame.StringifyTime(stage.Mission.Duration, UIGame.TimeFormat.SmallSecondsPlus.SetItems(2).SetVisibility(UIGame.TimeFormat.ItemVis.Optional))
        );
        DynamicText.SetDynamic("TotalFood", UIGame.StringifyValue(stage.Mission.Reward.Amount, false, 4));

        DynamicText.Push();

        if (Panel_BeginCue != null) {
            Panel_BeginCue.gameObject.SetActive(!stage.IsMissionActive);
        }
        if (Panel_BeganCue != null) {
            Panel_BeganCue.gameObject.SetActive(stage.IsMissionActive);
        }
        if (SLD_Timer != null) {
            // Fraction of the mission elapsed: a 30 second timer on a 120 second mission gives
            // 0.25.
            SLD_Timer.value = (float) (stage.Timer.TotalSeconds / stage.Mission.Duration.TotalSeconds);
        }

        UpdateLayoutElement();

        // Five walkers while the mission runs and none otherwise. The spawn loop only adds
        // workers; any surplus is removed later, as each one leaves the right edge.
        int workerCount = stage.IsMissionActive ? 5 : 0;
        while (workers.Count < workerCount) {
            SpawnWorkerVisuals();
        }

        // minX ends as the smallest anchor x of any worker, capped at 1 when there are none. It
        // feeds the removal test in the movement loop.
        float minX = 1;
        int gathering = 0;

        for (int i = 0; i < workers.Count; i++) {
            UIIWorker worker = workers[i];
            RectTransform wT = (RectTransform) worker.transform;
            minX = Mathf.Min(minX, wT.anchorMin.x);
            if (worker.IsGathering) gathering++;
        }

        if (TimeSinceGather > 3f && stage.IsMissionActive) {
            // Random.Range with ints returns 0, 1 or 2, so the stamp lands in the future. For 2,
            // TimeSinceGather passes 3 at now+5, giving 3 to 5 seconds between gathers.
            lastGatherTime = Time.time + UnityEngine.Random.Range(0, 3);

            // Pick a random idle worker near the centre
            UIIWorker workerU = null;
            // The k-th eligible worker replaces the choice with chance 1/k. This makes every idle
            // worker whose x lies strictly between 0.1 and 0.9 equally likely to be picked.
            int workersU = 0;
            for (int i = 0; i < workers.Count; i++) {
                UIIWorker worker = workers[i];
                if (worker.IsGathering) continue;
                Vector2 pos = ((RectTransform) worker.transform).anchorMin;
                if (Mathf.Abs(pos.x - 0.5f) < 0.4f) {
                    if (UnityEngine.Random.Range(0, ++workersU) == 0) {
                        workerU = worker;
                    }
                }
            }

            if (workerU != null) {
                UIIDiscovery discovery = RequireDiscovery();
                discovery.Begin(workerU, Resources.SelectRandom());
            }

        }

        // Timer is a TimeSpan. The stage closes only after the mission has ended and the timer has
        // run more than a minute below zero.
        if (!stage.IsMissionActive && stage.Timer < TimeSpan.FromMinutes(-1)) {
            Close();
        }

        // Update worker movements
        for (int i = 0; i < workers.Count; i++) {
            UIIWorker worker = workers[i];
            if (worker.IsGathering) continue;

            RectTransform wT = (RectTransform) worker.transform;
            Vector2 pos = wT.anchorMin;
            
            // The sine factor lies between 0.8 and 1.2 and depends only on index and speed, so
            // each worker keeps its own steady pace.
            pos.x += Time.deltaTime * worker.Speed
                * (
                    1f + 0.2f * Mathf.Sin(i * worker.Speed * 6)
                );

            // Walkers settle onto the ground line at one anchor unit per second. Swimmers are only
            // pulled back into the 0.2 to 0.8 band.
            if (!IsSwimming) {
                pos.y = Mathf.MoveTowards(pos.y, 0, Time.deltaTime);

            } else {
                pos.y = Mathf.MoveTowards(pos.y, Mathf.Clamp(pos.y, 0.2f, 0.8f), Time.deltaTime);
            }

            // Workers spawn at x between -1 and 0, so they stay hidden until x passes -0.05.
            worker.gameObject.SetActive(pos.x > -0.05f);

            if (pos.x > 1.05f) {
                // With no mission, workerCount is 0 and 2f / 0 is positive infinity, so every
                // worker leaving the right edge is destroyed. i is decremented so the worker
                // shifted into this slot is not skipped.
                if (workers.Count > workerCount && minX < 2f / workerCount) {
                    DestroyWorkerVisuals(i--);
                    continue;
                }

                // Wraps around a 1.1-wide track. For example, x = 1.06 gives (1.11 % 1.1) - 0.05 =
                // -0.04, just inside the visible left edge.
                pos.x = ((pos.x + 0.05f) % 1.1f) - 0.05f;

                minX = 0;
            }

            wT.anchorMin = pos;
            wT.anchorMax = pos;

            if (IsSwimming) {
                // Swimmers bob as the pivot's y swings between 0.2 and 0.8, phase-shifted by index
                // so they don't move in step.
                wT.pivot = new Vector2(0.5f, 0.5f + 0.3f * Mathf.Sin(Time.time - i)); 
            }
        }
    }

    /// <summary>
    /// Height eases from 0 to 370 as the time left goes from 0 to 0.5 seconds, and scale eases from
    /// 0.8 to 1 as it goes from 0.4 to 0.8. With more time left, both stay at full. The top offset
    /// is then derived from the bottom offset plus that height.
    /// </summary>
    private void UpdateLayoutElement() {
        if (LayoutElement != null) {
            InsightStage stage = GetStage();
            float timeLeft = (float)(stage.Mission.Duration.TotalSeconds - stage.Timer.TotalSeconds);

            LayoutElement.preferredHeight = Easing.PowerInOut(0, 370, 2, Mathf.InverseLerp(0f, 0.5f, timeLeft));
            RectTransform rT = (RectTransform) this.transform;
            rT.offsetMax = rT.offsetMax.OY(rT.offsetMin.y + LayoutElement.preferredHeight);
            rT.localScale = Vector3.one * Easing.PowerOut(0.8f, 1, 3, Mathf.InverseLerp(0.4f, 0.8f, timeLeft));
        }
    }

    /// <summary>
    /// Takes the most recently returned discovery from the end of the pool list, and instantiates
    /// one under Panel_Workers only when the pool is empty.
    /// </summary>
    private UIIDiscovery RequireDiscovery() {
        if (discoveries.Count > 0) {
            UIIDiscovery res = discoveries[discoveries.Count - 1];
            discoveries.RemoveAt(discoveries.Count - 1);
            return res;
        }

        UIIDiscovery discovery = UnityExt.Instantiate(DiscoveryPrefab, Panel_Workers, true, true);
        discovery.Initialise(this);
        return discovery;
    }
    public void Return(UIIDiscovery discovery) {
        discoveries.Add(discovery);
    }

    private void DestroyWorkerVisuals(int workerId) {
        Destroy(workers[workerId].gameObject);
        workers.RemoveAt(workerId);
    }

    private UIIWorker SpawnWorkerVisuals() {
        Vector2 pos = new Vector2(UnityEngine.Random.Range(-1f, 0f), IsSwimming ? UnityEngine.Random.Range(0.2f, 0.8f) : 0);
        return SpawnWorkerVisuals(pos);
    }
    private UIIWorker SpawnWorkerVisuals(Vector2 pos) {
        UIIWorker worker = UnityExt.Instantiate(WorkerPrefab, Panel_Workers, true, true);
        RectTransform wT = (RectTransform) worker.transform;
        wT.anchorMin = wT.anchorMax = pos;
        worker.transform.localPosition = worker.transform.localPosition.XY().Z(UnityEngine.Random.Range(-100, 0));
        workers.Add(worker);
        return worker;
    }
    private float Distance(RectTransform rectTransform, Vector3 position) {
        return Mathf.Abs(rectTransform.position.x - position.x);
    }

    public void BGUpdate() {
        if (ICO_Notification != null) {
            ICO_Notification.gameObject.SetActive(GetNotificationCount() > 0);
        }
    }
    public void Close() {
        Game.Instance.Insight.RemoveStage(GetStage().Mission.MissionId);
    }

    public int GetNotificationCount() {
        int count = 0;

        return count;
    }
}
