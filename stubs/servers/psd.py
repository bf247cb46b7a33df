# Stand-in for the PSD-to-character service (register, upload, progress, result files), used by server.py.
# An upload is accepted when it is a real PSD (header and the three length-prefixed sections that follow it);
# the case then reports its progress over a few polls and serves a blank placeholder character: an ASCII FBX
# with the skeleton and mesh names the character loader looks for, and two blank PNG textures.
import base64, json, random, struct, threading, uuid, zlib
from urllib.parse import parse_qsl, urlsplit

POLLS = 4               # progress polls before a case is finished
cases = {}              # caseId -> polls answered so far
keys = set()
lock = threading.Lock()


def reply(succ, **data):
    data['succ'] = succ
    return {'code': 0 if succ > 0 else 2, 'msg': 'ok' if succ > 0 else 'failed', 'data': data}


def register(h, body):
    key = '%016x' % random.getrandbits(64)
    with lock:
        keys.add(key)
    return 'text/plain', ('%s:%032x' % (key, random.getrandbits(128))).encode()


def psd_problem(data):
    """None for a readable PSD, else what is wrong with the file."""
    if len(data) < 26 or data[:4] != b'8BPS':
        return '文件不是PSD格式'
    version, channels, height, width, depth, mode = struct.unpack('>H6x H I I H H', data[4:26])
    if version not in (1, 2) or not 1 <= channels <= 56 or height < 1 or width < 1 or depth not in (1, 8, 16, 32):
        return 'PSD文件头有误'
    at = 26
    for size in (4, 4, 8 if version == 2 else 4):   # colour mode data, image resources, layers and masks
        if at + size > len(data):
            return 'PSD文件不完整'
        at += size + int.from_bytes(data[at:at + size], 'big')
    if at + 2 > len(data) or int.from_bytes(data[at:at + 2], 'big') > 3:
        return 'PSD文件不完整'
    return None


def upload(h, body):
    query = dict(parse_qsl(urlsplit(h.path).query))
    with lock:
        known = query.get('api_key') in keys
    if not known:
        return reply(0, errorMsg='api_key无效')
    try:
        data = base64.b64decode(json.loads(body.decode('utf-8'))['psdStr'], validate=True)
    except (ValueError, KeyError, TypeError):
        return reply(0, errorMsg='上传内容有误')
    problem = psd_problem(data)
    if problem:
        return reply(0, errorMsg=problem)
    case = uuid.uuid4().hex
    with lock:
        cases[case] = 0
    return reply(1, errorMsg='', caseId=case)


def progress(h, body):
    f = dict(parse_qsl(body.decode('ascii', 'replace'), keep_blank_values=True))
    case = f.get('caseId', '')
    with lock:
        if f.get('api_key') not in keys or case not in cases:
            return reply(0, errorMsg='任务不存在')
        cases[case] = polls = min(cases[case] + 1, POLLS)
    if polls < POLLS:
        return reply(1, errorMsg='', percent=100 * (polls - 1) // (POLLS - 1), finished=0)
    base = 'https://%s/belridex/api/virtual/reconstruct/resource?rawKey=%s' % (h.headers.get('Host', 'ai-api.example'), case)
    return reply(1, errorMsg='', percent=100, finished=1,
                 fbxUrl=base + '_model.fbx', faceUrl=base + '_face.png', bodyUrl=base + '_body.png')


def resource(h, body):
    raw = dict(parse_qsl(urlsplit(h.path).query)).get('rawKey', '')
    case, _, kind = raw.partition('_')
    with lock:
        done = cases.get(case) == POLLS
    if not done:
        return None
    if kind == 'model.fbx':
        return 'application/octet-stream', placeholder_fbx().encode()
    if kind == 'face.png':
        return 'image/png', blank_png(64, 64)
    if kind == 'body.png':   # wider than tall: its right square is the chest texture
        return 'image/png', blank_png(128, 64)
    return None


ROUTES = {
    '/belridex/api/register': register,
    '/belridex/api/virtual/reconstruct/upload/file': upload,
    '/belridex/api/virtual/reconstruct/progress': progress,
    '/belridex/api/virtual/reconstruct/resource': resource,
}


def blank_png(w, h):
    def chunk(kind, data):
        return struct.pack('>I', len(data)) + kind + data + struct.pack('>I', zlib.crc32(kind + data))
    rows = b''.join(b'\0' + b'\0\0\0\0' * w for _ in range(h))
    return (b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', w, h, 8, 6, 0, 0, 0))
            + chunk(b'IDAT', zlib.compress(rows)) + chunk(b'IEND', b''))


# The placeholder character. Bones (parent first): the loader hangs spring bones on hair bones 7 to 9 levels
# below the first level under skeleton_root and chest springs on chest_2/chest_3; the face driver poses
# skeleton_body_0/1/2/5 and moves chest_1.
HAIR = ['liuhai_%d' % i for i in range(9)]
BONES = [('skeleton_root', None), ('skeleton_body_0', 'skeleton_root'), ('skeleton_body_1', 'skeleton_body_0'),
         ('skeleton_body_2', 'skeleton_body_1'), ('skeleton_body_5', 'skeleton_body_2'),
         ('chest_1', 'skeleton_body_0'), ('chest_2', 'chest_1'), ('chest_3', 'chest_2')] \
    + [(name, HAIR[i - 1] if i else 'skeleton_body_5') for i, name in enumerate(HAIR)]
# Meshes: the face (with the mouth shapes the face driver sets, and the tracked mouth-open A25), lashes and
# brows take the face texture, "chest_<n>" the chest texture, any other "<name>_<n>" the body texture drawn in order n.
MESHES = [('lian', ['dazui', 'xiaozui', 'jawopen', 'A25_zhangzui']), ('jiemao', []), ('meimao', []), ('shenti_1', []),
          ('toufa_2', []), ('chest_5', [])]


def placeholder_fbx():
    objects, links = [], []
    ids = iter(range(1000, 100000))

    def arr(kind, values):
        return '%s: *%d {\n\t\t\ta: %s\n\t\t}' % (kind, len(values), ','.join(str(v) for v in values))

    bone_ids = {}
    for name, parent in BONES:
        bone_ids[name] = i = next(ids)
        objects.append('\tModel: %d, "Model::%s", "%s" {\n\t\tVersion: 232\n\t\tProperties70:  {\n'
                       '\t\t\tP: "Lcl Translation", "Lcl Translation", "", "A",0,%d,0\n\t\t}\n\t}'
                       % (i, name, 'Null' if parent is None else 'LimbNode', 0 if parent is None else 1))
        links.append((i, bone_ids[parent] if parent else 0))
    for name, shapes in MESHES:
        model, geometry = next(ids), next(ids)
        objects.append('\tModel: %d, "Model::%s", "Mesh" {\n\t\tVersion: 232\n\t}' % (model, name))
        objects.append('\tGeometry: %d, "Geometry::%s", "Mesh" {\n\t\t%s\n\t\t%s\n\t\tGeometryVersion: 124\n'
                       '\t\tLayerElementUV: 0 {\n\t\t\tVersion: 101\n\t\t\tName: "UVMap"\n'
                       '\t\t\tMappingInformationType: "ByPolygonVertex"\n\t\t\tReferenceInformationType: "Direct"\n'
                       '\t\t\t%s\n\t\t}\n\t\tLayer: 0 {\n\t\t\tVersion: 100\n\t\t\tLayerElement:  {\n'
                       '\t\t\t\tType: "LayerElementUV"\n\t\t\t\tTypedIndex: 0\n\t\t\t}\n\t\t}\n\t}'
                       % (geometry, name, arr('Vertices', [0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0]),
                          arr('PolygonVertexIndex', [0, 1, 2, -4]), arr('UV', [0, 0, 1, 0, 1, 1, 0, 1])))
        links += [(model, 0), (geometry, model)]
        if shapes:
            blend = next(ids)
            objects.append('\tDeformer: %d, "Deformer::%s", "BlendShape" {\n\t\tVersion: 100\n\t}' % (blend, name))
            links.append((blend, geometry))
            for shape in shapes:
                channel, target = next(ids), next(ids)
                objects.append('\tDeformer: %d, "SubDeformer::%s", "BlendShapeChannel" {\n\t\tVersion: 100\n'
                               '\t\tDeformPercent: 0\n\t\t%s\n\t}' % (channel, shape, arr('FullWeights', [100])))
                objects.append('\tGeometry: %d, "Geometry::%s", "Shape" {\n\t\tVersion: 100\n\t\t%s\n\t\t%s\n\t\t%s\n\t}'
                               % (target, shape, arr('Indexes', [2]), arr('Vertices', [0, 0.1, 0]), arr('Normals', [0, 0, 0])))
                links += [(channel, blend), (target, channel)]
    return ('; FBX 7.4.0 project file\nFBXHeaderExtension:  {\n\tFBXHeaderVersion: 1003\n\tFBXVersion: 7400\n}\n'
            'Objects:  {\n%s\n}\nConnections:  {\n%s\n}\n'
            % ('\n'.join(objects), '\n'.join('\tC: "OO",%d,%d' % link for link in links)))
