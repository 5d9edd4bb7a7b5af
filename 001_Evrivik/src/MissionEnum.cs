using System;using System.Collections;using System.Collections.Generic;using UnityEngine;using System.IO;using UnityEngine.AI;public enum MissionEnum{Mission,}
